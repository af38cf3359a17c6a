/*
 * Main window of the tool; its constructor only runs the designer setup, which sets font-based
 * scaling and the "Form1" title.
 */
using System.Windows.Forms;

namespace HM_
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
