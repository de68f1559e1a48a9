using System.Runtime.CompilerServices;

// The tests reach the internal installer (PluginMgr, PluginConfig) of this assembly.
[assembly: InternalsVisibleTo("GARLEZO.Tests")]
