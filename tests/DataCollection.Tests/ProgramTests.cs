/*
 * Opens HM_.Form1 modelessly, pumps pending messages once, and checks it is visible with the title
 * Form1 before closing it.
 */
using System.Windows.Forms;
using Xunit;

namespace DataCollection.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Form1OpensAsProgramStartsIt()
        {
            using (var form = new HM_.Form1())
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Visible);
                Assert.Equal("Form1", form.Text);
                form.Close();
            }
        }
    }
}
