/*
 * Creates a progress bar UI whose dialog shows the given title.
 */
using ClrLib.Interfaces;

namespace Archiver.Infrastructure
{
  public interface IProgressBarUiFactory
  {
    IProgressBarUi CreateProgressBarUi(string dialogTitle);
  }
}
