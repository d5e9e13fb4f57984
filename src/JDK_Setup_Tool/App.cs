using System.Windows;

namespace JDK_Setup_Tool
{
    public partial class App : Application
    {
    }
}
