using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// 組件的一般資訊是由下列的屬性集控制。
// 變更這些屬性值即可修改組件的相關
// 資訊。
[assembly: AssemblyTitle("OptionTrader")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("QuaveVo Tech Corp.")]
[assembly: AssemblyProduct("I4")]
[assembly: AssemblyCopyright("Copyright © QuaveVo Tech Corp. 2015")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// 組件沒有任何要公開的類型。
[assembly: ComVisible(false)]

[assembly: NeutralResourcesLanguage("zh-tw", UltimateResourceFallbackLocation.Satellite)]

[assembly: AssemblyVersion("1.0.7.0")]
[assembly: AssemblyFileVersion("1.0.7.0")]
