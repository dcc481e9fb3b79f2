using System.Windows.Forms;

namespace SharedLibs.Controls
{
    /// <summary>
    /// The base form of the shared dialogs.
    /// </summary>
    public class DCForm : Form
    {
        public DCForm()
        {
        }

        public DCForm(bool matchSystemDarkMode)
        {
            MatchSystemDarkMode = matchSystemDarkMode;
        }

        /// <summary>
        /// Whether the form follows the system's dark mode.
        /// </summary>
        public bool MatchSystemDarkMode { get; set; }
    }
}
