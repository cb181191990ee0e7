using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace USHistoryFlashcards
{
	public partial class Print4 : Page
	{
		// Executes when the user navigates to this page.
		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
		}
	}
}
