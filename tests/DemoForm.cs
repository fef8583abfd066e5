using System.Windows.Forms;

namespace UniExpToolsTests
{
    /// <summary>
    /// A caller's form for SetLanguage: its English texts are in DemoForm.resx.
    /// </summary>
    public class DemoForm : Form
    {
        public Button OkButton = new Button();
        public ToolStripMenuItem ExitItem = new ToolStripMenuItem();

        public DemoForm()
        {
            OkButton.Name = "OkButton";
            Controls.Add(OkButton);
            // Separators among a menu's items and drop-down items are not menu items.
            ToolStripMenuItem FileMenu = new ToolStripMenuItem();
            FileMenu.DropDownItems.AddRange(new ToolStripItem[] { new ToolStripSeparator(), ExitItem });
            ExitItem.Name = "ExitItem";
            MenuStrip Menu = new MenuStrip();
            Menu.Items.AddRange(new ToolStripItem[] { new ToolStripSeparator(), FileMenu });
            Controls.Add(Menu);
        }
    }
}
