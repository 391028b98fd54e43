using System.Windows;
using Newtonsoft.Json;

namespace NetFloorTool
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
    }
}
