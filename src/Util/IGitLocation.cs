namespace Archiver.Util
{
  /// <summary>
  /// Provides the location of the git executable.
  /// </summary>
  public interface IGitLocation
  {
    /// <summary>
    /// Full path to the git executable.
    /// </summary>
    string PathToGitExe { get; }
  }

}
