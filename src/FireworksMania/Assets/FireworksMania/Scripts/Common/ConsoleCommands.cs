namespace FireworksMania.Assets.FireworksMania.Scripts.Common
{
    public static class ConsoleCommands
    {
        public enum ModIoEnvironmentEnum
        {
            Production,
            Test
        }

        /// <summary>
        /// Process-wide static setting, Production until something changes it.
        /// </summary>
        public static ModIoEnvironmentEnum ModIoEnvironment { get; set; } = ModIoEnvironmentEnum.Production;
    }
}
