using System.Reflection;
using System.Windows;

namespace Collage
{
    /// <summary>
    /// The program's name and version, as the assembly gives them.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            this.nameText.Text = "ZalvoLio";
            this.versionText.Text = "Version " + name.Version;
        }
    }
}
