namespace Evrerel.Sky
{
	/// <summary>
	/// Where a resource is read from: the app's Resources (bundled with it), an asset bundle in
	/// StreamingAssets or in the local data folder, or a plain file in either. Callers name these
	/// places in three ways, so some members are other names of the one before them.
	/// </summary>
	public enum ResourceSourceType
	{
		Resources, Bundle = Resources,
		StreamingAssetsAssetBundle, StreamingAssets = StreamingAssetsAssetBundle, StreamingAsset = StreamingAssetsAssetBundle,
		LocalAssetBundle,
		StreamingAssetsFile,
		LocalFile
	}
}
