namespace Stop_Motion_Studio.Capture.Legacy_Camera
{
    /// <summary>
    /// A snapshot of one DirectShow camera property: its range, default, current value and which
    /// of the Auto and Manual modes it offers and is in.
    /// </summary>
    public class CALegacyCameraProperty
    {
        public bool Available { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public int Step { get; set; }
        public int Default { get; set; }
        public int CurrentValue { get; set; }
        public bool CanAuto { get; set; }
        public CALegacyCameraControlFlags Flags { get; set; }
        public CALegacyCameraControlFlags CurrentFlags { get; set; }

        public bool CanManual => (Flags & CALegacyCameraControlFlags.Manual) != 0;

        public bool IsAuto => (CurrentFlags & CALegacyCameraControlFlags.Auto) != 0;
    }
}
