/*
 * Code-behind for a page whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;


namespace Bounce
{
    public partial class Info : PhoneApplicationPage
    {
        
        // Constructor
        public Info()
        {
            InitializeComponent();
        }
    }
}
