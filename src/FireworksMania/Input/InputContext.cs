namespace FireworksMania.Input
{
    /// <summary>
    /// Modes for InputManager.SetContext. Each decides which actions stay enabled and whether the
    /// cursor is locked.
    /// </summary>
    public enum InputContext
    {
        GamePlay,
        GameMenu,
        GameInventory,
        GameToolMenu,
        TextInput
    }
}
