/*
 * A modal dialog for a manual backup, shown over an owner window.
 */
using System.Windows.Forms;

namespace Archiver.UI.Interface
{
  internal interface IManualBackupUI
  {
    DialogResult ShowDialog(IWin32Window owner);
  }
}
