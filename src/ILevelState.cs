/// <summary>
/// One callback that receives a LevelData.LevelLoadState value when the load state changes.
/// </summary>
public interface ILevelState {
    void LevelLoadStateChanged (LevelData.LevelLoadState state);
}
