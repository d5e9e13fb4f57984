#!/usr/bin/env python3
"""Stand-in for the activation and payment server and for the two JDK mirrors.

Activation and payment (check_activation.php, create_payment.php): a plain stand-in for a licence
and billing service, so it never activates a number. Every check answers "not activated", and every
payment order is an unpaid one whose QR image is a blank placeholder PNG served by this stand-in.

Mirrors, given --java (the built stubs/java java.exe): /openjdk/ stands in for the Huawei OpenJDK
index and /Adoptium/8/jdk/x64/windows/ for the TUNA Adoptium JDK 8 directory. A listed Windows zip
is built on request: <top>/bin/java.exe and javac.exe (both the stand-in), <top>/release and
stored filler in <top>/lib/modules.
Run: python3 stubs/server.py --port 8000 [--java stubs/java/bin/Debug/net48/java.exe]
"""
import argparse
import io
import json
import struct
import uuid
import zipfile
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

OPENJDK_VERSIONS = ["11.0.1", "11.0.2", "17.0.1", "17.0.2", "21.0.2"]
ADOPTIUM8 = "/Adoptium/8/jdk/x64/windows/"
ADOPTIUM8_BUILDS = ["8u412b08", "8u432b06", "8u442b06"]


def listing(names):
    return "<html><body><pre>\n" + "".join('<a href="%s">%s</a>\n' % (n, n) for n in ["../"] + names) + "</pre></body></html>\n"


def mirror_pages():
    pages = {"/openjdk/": listing([v + "/" for v in OPENJDK_VERSIONS])}
    for v in OPENJDK_VERSIONS:
        pages["/openjdk/%s/" % v] = listing(["openjdk-%s_linux-x64_bin.tar.gz" % v, "openjdk-%s_windows-x64_bin.zip" % v])
    names = ["OpenJDK8U-jdk_x64_windows_hotspot_%s.%s" % (b, ext) for b in ADOPTIUM8_BUILDS for ext in ("msi", "zip")]
    pages[ADOPTIUM8] = listing(names)
    return pages


def jdk_archives():
    archives = {"/openjdk/%s/openjdk-%s_windows-x64_bin.zip" % (v, v): ("jdk-" + v, v) for v in OPENJDK_VERSIONS}
    for build in ADOPTIUM8_BUILDS:
        update, number = build[2:].split("b")
        path = ADOPTIUM8 + "OpenJDK8U-jdk_x64_windows_hotspot_%s.zip" % build
        archives[path] = ("jdk8u%s-b%s" % (update, number), "1.8.0_" + update)
    return archives


PAGES = mirror_pages()
ARCHIVES = jdk_archives()


def jdk_zip(top, version, java):
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w", zipfile.ZIP_STORED) as archive:
        archive.writestr(top + "/bin/java.exe", java)
        archive.writestr(top + "/bin/javac.exe", java)
        archive.writestr(top + "/release", 'JAVA_VERSION="%s"\n' % version)
        archive.writestr(top + "/lib/modules", bytes(1536 * 1024))
    return buffer.getvalue()


def blank_png(size=200):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))

    rows = b"".join(b"\x00" + b"\xff" * size for _ in range(size))
    header = struct.pack(">IIBBBBB", size, size, 8, 0, 0, 0, 0)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body, content_type):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def send_json(self, value):
        self.send(200, json.dumps(value, ensure_ascii=False).encode("utf-8"), "application/json; charset=utf-8")

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = parse_qs(self.rfile.read(length).decode("utf-8"))
        phone = form.get("phone", [""])[0]
        if self.path == "/check_activation.php":
            self.send_json({"success": True, "activated": False, "phone": phone})
        elif self.path == "/create_payment.php":
            base = "http://" + self.headers.get("Host", "localhost")
            out_trade_no = uuid.uuid4().hex
            payurl = base + "/pay.php?out_trade_no=" + out_trade_no
            self.send_json({"success": True, "activated": False, "phone": phone, "out_trade_no": out_trade_no,
                            "payurl": payurl, "qrcode": payurl, "img": base + "/qr.png"})
        else:
            self.send(404, b"not found", "text/plain")

    def do_GET(self):
        if self.path == "/qr.png":
            self.send(200, blank_png(), "image/png")
        elif self.path in PAGES:
            self.send(200, PAGES[self.path].encode("utf-8"), "text/html; charset=utf-8")
        elif self.path in ARCHIVES and self.server.java:
            self.send(200, jdk_zip(*ARCHIVES[self.path], self.server.java), "application/zip")
        else:
            self.send(404, b"not found", "text/plain")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8000)
    parser.add_argument("--java", help="the built stubs/java java.exe, put into every JDK zip")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("localhost", args.port), Handler)
    server.java = open(args.java, "rb").read() if args.java else None
    server.serve_forever()


if __name__ == "__main__":
    main()
