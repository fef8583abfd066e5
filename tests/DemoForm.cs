using System.Windows.Forms;

namespace UniExpToolsTests
{
    /// <summary>
    /// A caller's form for SetLanguage: its English texts are in DemoForm.resx.
    /// </summary>
    public class DemoForm : Form
    {
        public Button OkButton = new Button();

        public DemoForm()
        {
            OkButton.Name = "OkButton";
            Controls.Add(OkButton);
        }
    }
}
