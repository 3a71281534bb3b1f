namespace AboutPlugin
{
	/// <summary>
	/// Turns what a business-card reader (a scanner, a file choice) hands over into documents; created by type name from
	/// a PluginModule and set up with its Config.
	/// </summary>
	public interface IAboutBusinessCardInputter
	{
		void Initialize(IAboutConfigManager configManager, PluginModule module);
		IAboutResponse GetInput(object args);
		string GetError();
	}
}
