/*
 * A disposable modal dialog that shows text set by the caller and exposes the revision the user
 * chose through SelectedRevision.
 */
using Archiver.Domain;

using System.Windows.Forms;

namespace Archiver.UI.Interface
{
  internal interface ISelectRevisionUI :
    System.IDisposable
  {
    DialogResult ShowDialog(IWin32Window owner);
    void SetDialogText(string text);
    Revision SelectedRevision { get; }
  }
}
