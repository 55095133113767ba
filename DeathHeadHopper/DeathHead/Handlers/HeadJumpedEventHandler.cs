namespace DeathHeadHopper.DeathHead.Handlers
{
    /// <summary>
    /// Delegate for the EventHandler that is called during head jumps.
    /// </summary>
    public delegate void HeadJumpedEventHandler();
}
