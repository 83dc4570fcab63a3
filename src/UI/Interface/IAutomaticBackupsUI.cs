using System.Windows.Forms;

namespace Archiver.UI.Interface
{
  /// <summary>
  /// Interface for UI of automatic backups archiver (Default, Basic Modeler).
  /// </summary>
  public interface IAutomaticBackupsUI :
    System.IDisposable
  {
    /// <summary>
    /// Modal; result tells the caller how the dialog was closed.
    /// </summary>
    DialogResult ShowDialog(IWin32Window owner);
  }
}
