namespace Torteza.Data.State;

public interface IApplicationStateKeeper
{
    /// <summary>
    /// Restores the main window from the saved state.
    /// </summary>
    void StartKeeper();

    /// <summary>
    /// Saves the main window's current state.
    /// </summary>
    void BackupState();
}
