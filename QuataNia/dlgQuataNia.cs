/*
 * A fixed-size dialog whose only control is an OK button that closes it with DialogResult.OK.
 */
using System.Windows.Forms;

namespace QuataNia
{
    public partial class dlgQuataNia : Form
    {
        public dlgQuataNia()
        {
            InitializeComponent();
        }
    }
}
