/// <summary>
/// ターンキューに積まれる1つの処理
/// </summary>
public interface ITurn
{
    void Process();     // 処理を始める
    bool IsFinish();    // 処理が終わったか
    /// <summary>
    /// A turn counts as done only once Finish is called, not when Process returns.
    /// </summary>
    void Finish();      // 処理の終了を知らせる
}
