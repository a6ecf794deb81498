/*
 * Registers extra code-page encodings when the application starts, before any window opens.
 */
using System.Text;
using System.Windows;

namespace DalneBex
{
    public partial class App : Application
    {
        public App()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);   //shift_jisに必要
        }
    }
}
