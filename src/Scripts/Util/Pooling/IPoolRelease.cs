/// <summary>
/// A pooled view that clears its state when it goes back to the pool.
/// </summary>
public interface IPoolRelease
{
	void ReleaseObject();
}
