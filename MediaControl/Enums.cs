namespace MediaControl
{
    /// <summary>
    /// Remote control buttons. The value crosses remoting as an int (RemoteButtonPressed), so both
    /// processes must use this same enum.
    /// </summary>
    public enum RemoteControlButton
    {
        Unknown,
        Clear, Enter, Back, Details, Guide, TVJump, StandBy,
        Up, Down, Left, Right,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        Play, Pause, Stop, Record, FastForward, Rewind, NextTrack, PreviousTrack,
        ChannelUp, ChannelDown, VolumeUp, VolumeDown, VolumeMute,
        Red, Green, Yellow, Blue,
        DVDMenu, DVDAudio, DVDSubtitle, DVDAngle,
        MyTV, MyVideos, MyPictures, MyMusic, RecordedTV,
        OEM1, OEM2,
        BlockHook, UnblockHook
    }

    /// <summary>
    /// Device that sent an app command.
    /// </summary>
    public enum InputDevice
    {
        Key,
        Mouse,
        OEM
    }

    /// <summary>
    /// Messenger status of a user.
    /// </summary>
    public enum UserStatus
    {
        Unknown
    }
}
