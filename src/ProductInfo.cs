/// <summary>
/// Summary description for ProductInfo.
/// </summary>
class ProductInfo
{
	public string Assembly;
	public string AssemblyPath;
	/// <summary>
	/// Item names to purge, split from the "controls" attribute.
	/// </summary>
	public string[] Controls;
	public string TabName;
	
}
