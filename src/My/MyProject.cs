namespace TORTERIO.TORTERIOTools.My
{
    /// <summary>
    /// The parts of Visual Basic's generated My namespace that this library calls: the computer's
    /// file system and the project settings.
    /// </summary>
    internal static class MyProject
    {
        private static readonly Microsoft.VisualBasic.Devices.Computer pComputer = new Microsoft.VisualBasic.Devices.Computer();

        internal static Microsoft.VisualBasic.Devices.Computer Computer
        {
            get
            {
                return pComputer;
            }
        }
    }

    internal static class MySettingsProperty
    {
        internal static global::TORTERIO.TORTERIOTools.Settings Settings
        {
            get
            {
                return global::TORTERIO.TORTERIOTools.Settings.Default;
            }
        }
    }
}
