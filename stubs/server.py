#!/usr/bin/env python3
"""Stand-in for the activation and payment server (check_activation.php, create_payment.php).

A plain stand-in for a licence and billing service: it never activates a number. Every check
answers "not activated", and every payment order is an unpaid one whose QR image is a blank
placeholder PNG served by this stand-in. Run: python3 stubs/server.py --port 8000
"""
import argparse
import json
import struct
import uuid
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs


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
        else:
            self.send(404, b"not found", "text/plain")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8000)
    args = parser.parse_args()
    ThreadingHTTPServer(("localhost", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
