/*
 * Holds shared string constants for the backup folder, registry value names and their defaults,
 * revision labels and tags, and a file-type filter.
 */
namespace Archiver
{
  public static class Constants
  {
    public const string sBACKUP_DIRECTORY = "\\backup\\";

    public const string sREGISTRY_KEY_BACKUP_RUN = "RunAutomaticBackup";
    public const string sREGISTRY_KEY_TRACK_USER = "TrackUser";

    public const string sSUB_REGISTRY_KEY_NAME = "MelvoRio";

    /// <summary>
    /// Defaults are stored as the text "True" or "False", not as bool values, so any code reading
    /// them has to parse the string.
    /// </summary>
    public const string sDEFAULT_AUTO_BACKUP_RUN = "True";
    public const string sDEFAULT_USER = "False";

    public const string sBACKUP = "Backup";

    public const string sREVISION_NAME = "Name:";
    public const string sREVISION_COMMENT = "Comment:";
    public const string sAUTO_BACKUP_TAG = "Autobackup";
    public const string sRESTORE_TAG = "Restore";

    /// <summary>
    /// This uses the file dialog Filter format of description|pattern pairs. It gives three groups,
    /// and the last group matches every file.
    /// </summary>
    public const string sCOPY_FILE_TYPES =
      "DWG, DXF, IFC, ZIP, PDF|*.dwg; *.dxf; *.ifc; *.zip; *.pdf|3DS, CFI, VEC|*.3ds;*.cfi;*.vec|All files (*.*)|*.*";
  }
}
