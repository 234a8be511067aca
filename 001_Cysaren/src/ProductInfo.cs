internal static class ProductInfo
{
    internal const string Version = "2.2.0.494";
    internal const string ProductName = "CustomSetup";
    public  const string Company = "CYSAREN Software";
    public  const string Copyright = "© 1996-2025 by Example Rights Holder";
}
