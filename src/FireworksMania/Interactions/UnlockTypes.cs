namespace FireworksMania.Interactions
{
    /// <summary>
    /// Temporarily unlocks are held in memory for the current session only. Permanent unlocks are
    /// saved to UnlockedItems.json.
    /// </summary>
    public enum UnlockTypes
    {
        Temporarily,
        Permanent
    }
}
