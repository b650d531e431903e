namespace MrOrbit21
{
	public partial class App : System.Windows.Application
	{
	}
}
