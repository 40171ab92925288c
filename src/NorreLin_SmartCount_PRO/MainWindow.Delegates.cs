using System.Windows;

namespace NorreLin_SmartCount_PRO
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Signature for a parameterless callback that shows a startup message box.
		/// </summary>
		private delegate void delegate_startup_messagebox();
	}
}
