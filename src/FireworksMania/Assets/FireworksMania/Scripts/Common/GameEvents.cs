namespace FireworksMania.Assets.FireworksMania.Scripts.Common
{
    public enum GameEvents
    {
        /// <summary>
        /// This is the only member, so it is also the default value, 0.
        /// </summary>
        None
    }
}
