namespace calvirix.stopmotionstudio.project;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Microsoft.UI.Xaml.Media;

using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using StopMotionStudio.Project;

/// Represents a frame in stop motion project, can be a captured image or a text slide.
public class CAFrame : INotifyPropertyChanged
{
    /// The different frame types
    public enum FrameType {
        FrameTypeImage = 0,
        FrameTypeCapture,
        FrameTypeCardTitle,
        FrameTypeCardCredits,
        FrameTypeCard,
        FrameTypePlaceholder
    };

    public int FrameNumber {
        get { return this._frameNumber; }
        set {
            _frameNumber = value;
            OnPropertyChanged("FrameNumber");
        }
    }

    /// Raised when a property on this object has a new value.
    public event PropertyChangedEventHandler PropertyChanged;

    /// Raises the PropertyChanged event if needed.
    protected void OnPropertyChanged(String name)
    {
        // With no subscribers the event is null, and nothing is raised.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public Microsoft.UI.Xaml.Media.ImageSource ThumbImage {
        get { return this._thumbImage; }
        set {
            _thumbImage = value;
            OnPropertyChanged("ThumbImage");
        }
    }

    public short[] AudioWaveformData {
        get { return this._audioWaveFormData; }
        set {
            _audioWaveFormData = value;
            OnPropertyChanged("AudioWaveformData");
        }
    }

    /// Number of frames to show this image
    public int duration {
        get { return this._duration; }
        set {
            _duration = value;
            OnPropertyChanged("duration");
        }
    }

    /// The type of the frame
    public FrameType type { get { return this._type; } }

    /// The ID of the frame
    public string frameID { get { return this._frameID; } }

    /// The UUID of the frame
    public string UID { get { return this._UID; } }

    /// Frame number
    private int _frameNumber = 0;

    /// Image preview
    private Microsoft.UI.Xaml.Media.ImageSource _thumbImage;

    /// Audio data
    private short[] _audioWaveFormData;

    /// The type of frame
    private FrameType _type;

    /// The id of this frame
    private string _frameID;

    /// The UUID of this frame
    private string _UID;

    /// Number of frames to show this image
    private int _duration = 1;

    // All computed metadata
    private Dictionary<string, Object> _metaData = new Dictionary<string, Object>();

    // Audio
    private CAAudioClip _audio;

    /// Create a new frame
    public CAFrame(FrameType type) {
        // Generate a UUID
        this._UID = CAUtil.createUUID();
        // A new frame starts with frameID equal to UID. Loaded frames may have them differ.
        this._frameID = this._UID;
        // Set the type
        this._type = type;
    }

    /// Create a frame from an dictionary objects
    public CAFrame(Dictionary<string, Object> dict) {
        // Map attributes
        if (dict.ContainsKey("UID")) {
            // A stored UID is kept, so a frame keeps its identity across save and load.
            _UID = (string)dict["UID"];
        } else {
            // Generate a UUID
            this._UID = CAUtil.createUUID();
        }

        if (dict.ContainsKey("FRAME_ID")) {
            _frameID = (string)dict["FRAME_ID"];
        } else {
            this._frameID = CAUtil.createUUID();
        }

        if (dict.ContainsKey("FRAME_TYPE")) {
            // The stored value is the int from encode. Unboxing it to the enum works because the
            // enum's underlying type is int.
            _type = (FrameType)dict["FRAME_TYPE"];
        } else {
            _type = FrameType.FrameTypeImage;
        }

        if (dict.ContainsKey("DURATION")) {
            // The value must be a boxed int, or the cast throws InvalidCastException.
            _duration = (int)dict["DURATION"];
        } else {
            // A missing duration means the frame is shown once, the same as a new frame.
            _duration = 1;
        }

        if (dict.ContainsKey("AUDIO")) {
            Dictionary<string, Object> audioClipData = (Dictionary<string, Object>)dict["AUDIO"];
            this._audio = new CAAudioClip(audioClipData);
        }

    }

    /// Copy this frame, generate a new UUID
    public CAFrame Copy() {
        // Encode the object
        Dictionary<string, Object> dict = encode();

        // Create a new UUID
        string uuid = CAUtil.createUUID();

        // Add the new UUID
        dict["UID"] = uuid;
        // UID and FRAME_ID get the same fresh value, matching a newly created frame, so the copy
        // shares no identity with its source.
        dict["FRAME_ID"] = uuid;

        // Return a copy of the frame
        return new CAFrame(dict);
    }

    /// Encode the object
    public Dictionary<string, Object> encode() {
        // Create a dictionary
        Dictionary<string, Object> dict = new Dictionary<string, Object>();

        // Store the attributes
        dict.Add("FRAME_ID", _frameID);
        dict.Add("UID", _UID);
        dict.Add("FRAME_TYPE", (int)_type);
        dict.Add("DURATION", _duration);

        if (this._audio != null) {
            // The AUDIO key is written only when a clip exists, and the loading constructor treats
            // its absence as no audio.
            dict.Add("AUDIO", Audio.Encode());
        }

        // Return the dict
        return dict;
    }

    public bool CanCopy {
        get {
            // A capture frame is a live slot, so copy, hold and delete are refused for it. Every
            // other type allows them.
            if (type == FrameType.FrameTypeCapture) {
                return false;
            } else {
                return true;
            }
        }
    }

    public bool CanPaste {
        get {
            // Pasting is allowed onto any frame type, including capture.
            return true;
        }
    }

    public bool CanHold {
        get {
            if (type == FrameType.FrameTypeCapture) {
                return false;
            } else {
                return true;
            }
        }
    }
    public bool CanDelete {
        get {
            if (type == FrameType.FrameTypeCapture) {
                return false;
            } else {
                return true;
            }
        }
    }

    public CAAudioClip Audio {
        get { return this._audio; }
        set {
            _audio = value;
            OnPropertyChanged("Audio");
        }
    }

    /// Encode the metadata
    private Dictionary<string, Object> EncodeMetadata()
    {
        Dictionary<string, Object> dict = new Dictionary<string, Object>();
        foreach (string key in this._metaData.Keys) {
            Object obj = this._metaData[key];
            // Serializable entries are written in their encoded dictionary form. Primitives are
            // stored directly.
            if (obj is CAInterfaceSerializable) {
                CAInterfaceSerializable srObj = obj as CAInterfaceSerializable;
                dict[key] = srObj.Encode();
            } else {
                dict[key] = obj;
            }
        }
         return dict;
    }

    /// Set an object metadata by key.
    public void SetObjectForKey(Object obj, string key) {
        // Only serializable objects and a few primitives are accepted, so EncodeMetadata can write
        // every entry either as-is or through Encode. Anything else throws.
        if (obj is CAInterfaceSerializable) {
            _metaData[key] = obj;
        } else if (obj is String || obj is Boolean || obj is int || obj is Double) {
            _metaData[key] = obj;
        } else {
            throw new Exception("Object is not serializable.");
        }
    }
}

/// List of frames and all their properties.
public sealed class CAFrameList
{
    /// Frame at the playhead
    private CAFrame _frameAtPlayhead = null;

    /// Observeable version of _frameList
    private readonly ObservableCollection<CAFrame> _frameList = new ObservableCollection<CAFrame>();

    public CAFrame FrameAtPlayhead {
        get {
            if (_frameAtPlayhead == null) {
                // With no explicit playhead, the first frame is used and remembered.
                if (_frameList != null && _frameList.Count > 0) {
                    _frameAtPlayhead = _frameList[0];
                } else {
                    DLog.Debug("Playhead is null and no framelist.", nameof(FrameAtPlayhead));
                }
            }
            return _frameAtPlayhead;
        }
        set {
            // Null is not stored, so once a frame is set the playhead keeps a value.
            if (value == null) {

                DLog.Debug("Playhead is set to a null frame!", nameof(FrameAtPlayhead));

            } else {
                _frameAtPlayhead = value;
            }
        }
    }

    /// Return an oberservable collection
    public ObservableCollection<CAFrame> GetObservableCollection() {
        return _frameList;
    }

    public int CaptureIndex {
        get {
            // With no capture frame this passes null, IndexOf gives -1, and -1 is returned.
            CAFrame captureFrame = FindFirstOccurrenceOfFrameWithType(CAFrame.FrameType.FrameTypeCapture);
            int idx = GetIndexOfFrame(captureFrame);
            if (idx == -1) {
                DLog.Error("No capture index in frame list of length {0}", _frameList.Count);
            }
            return idx;
        }
    }

    public int Count {
        get {
            return _frameList.Count;
        }
    }

    public CAFrameList () {
        // A capture frame is always available
        CAFrame captureFrame = new CAFrame(CAFrame.FrameType.FrameTypeCapture);
        _frameList.Add(captureFrame);
        this.FrameAtPlayhead = captureFrame;
    }

    public CAFrameList(Dictionary<string, object> dict) {
        // The unboxing cast needs a boxed double, which Encode writes as 4.0.
        double frameListVersion = (double)dict["FRAMELIST_VERSION"];

        DLog.Debug($"Framelist version {frameListVersion} found.");

        List<object> savedFramelist = new List<Object>((object[])dict["FRAMELIST_DATA"]);

        DLog.Debug($"Found {savedFramelist.Count} frames in framelist.");

        foreach (Dictionary<string, Object> frameDict in savedFramelist) {
            _frameList.Add(new CAFrame(frameDict));
        }
        // At least one frame must have been loaded, or this index throws.
        this._frameAtPlayhead = _frameList[0];
    }

    public void AddFrame(CAFrame frame) {
        _frameList.Add (frame);
    }

    public void InsertFrame(int atIndex, CAFrame frame) {
        if (_frameList.Count > atIndex && atIndex >= 0) {
            _frameList.Insert (atIndex, frame);
        } else {
            // An index equal to or beyond Count appends. A negative index, or 0 on an empty list,
            // inserts nothing.
            if (atIndex > 0) {
                DLog.Debug("Access is out of bound using add instead.");
                _frameList.Add(frame);
            } else {
                DLog.Error("Access to out of bounds index {0}", atIndex);
            }
        }
    }

    public void RemoveFrame(CAFrame frame) {
        // The playhead is moved before removal so it never points at a removed frame. The next
        // frame is preferred, then the previous one.
        if (this.FrameAtPlayhead == frame) {
            CAFrame newPlayheadFrame = GetNextFrame(frame);
            if (newPlayheadFrame == null) {
                newPlayheadFrame = GetPreviousFrame(frame);
            }
            this.FrameAtPlayhead = newPlayheadFrame;
        }
        _frameList.Remove (frame);
    }

    /// <summary>
    /// No CanDelete check here, so move and reverse can also relocate the capture frame.
    /// </summary>
    private void RemoveFramesInternal(List<CAFrame> frames) {
        foreach (CAFrame frame in frames) {
            RemoveFrame(frame);
        }
    }

    /// Remove a range of frames
    public void RemoveFrames(List<CAFrame> frames) {
        foreach (CAFrame frame in frames) {
            // Don't delete capture frame
            if (frame.CanDelete) {
                // CanDelete is false for the capture frame, so the list always keeps it.
                RemoveFrame(frame);
            }
        }
    }

    public CAFrame GetFrameAtIndex(int atIndex) {
        if (_frameList.Count > atIndex && atIndex >= 0) {
            return _frameList[atIndex];
        } else {
            DLog.Debug($"Access to frame at index [{atIndex}] is out of bound {_frameList.Count}.");
        }
        return null;
    }

    public int GetIndexOfFrame(CAFrame frame) {
        return _frameList.IndexOf(frame);
    }

    /// Fetch the fully expanded version of framelist.
    public List<CAFrame> GetExpandedFrameList() {
        List<CAFrame> nframes = new List<CAFrame>();
        for (int i = 0; i < _frameList.Count; i++) {
            CAFrame frame = GetFrameAtIndex(i);
            // A frame is repeated once per unit of duration. For example, durations 1,3 expand to
            // 4 entries, with the second frame repeated three times.
            for (int j = 0; j < frame.duration; j++) {
                nframes.Add(frame);
            }
        }
        return nframes;
    }

    /// Fetch the fully expanded version of framelist.
    public List<CAFrame> GetExpandedFrameListWithoutCaptureFrame() {
        List<CAFrame> nframes = new List<CAFrame>();
        for (int i = 0; i < _frameList.Count; i++) {
            CAFrame frame = GetFrameAtIndex(i);
            for (int j = 0; j < frame.duration; j++) {
                // The capture frame adds no entries here, whatever its duration.
                if (frame.type != CAFrame.FrameType.FrameTypeCapture) {
                    nframes.Add(frame);
                }
            }
        }
        return nframes;
    }

    public CAFrame GetPreviousFrame(CAFrame frame) {
        int atIndex = GetIndexOfFrame(frame);
        atIndex--;
        if (atIndex >= 0) {
            return _frameList[atIndex];
        }
        return null;
    }

    public CAFrame GetNextFrame(CAFrame frame) {
        int atIndex = GetIndexOfFrame(frame);
        atIndex++;
        if (atIndex < _frameList.Count) {
            return _frameList[atIndex];
        }
        return null;
    }

    public CAFrame FindFirstOccurrenceOfFrameWithType(CAFrame.FrameType type) {
        foreach (CAFrame frame in _frameList) {
            if (frame.type == type) {
                return frame;
            }
        }
        return null;
    }

    /// Insert a list of frames at the given indexes
    public void InsertFrames(List<CAFrame> frames, List<int> indexes) {
        if (frames == null || indexes == null) {
            return;
        }

        // indexes may not be ordered
        var dict = new Dictionary<int, CAFrame>();
        for (int i = 0; i < frames.Count; i++) {
            // Frames and indexes are paired by position. A duplicate index makes Dictionary.Add
            // throw, and an indexes list shorter than frames throws ArgumentOutOfRangeException.
            dict.Add(indexes[i], frames[i]);
        }

        // Generate a sorted index list
        indexes.Sort();

        // Insert frames in the sorted order
        foreach (int idx in indexes) {
            CAFrame frame = dict[idx];

            // Insert the frame at index
            if (idx >= this._frameList.Count) {
                // Don't insert outside the list...
                _frameList.Add(frame);
            } else {
                _frameList.Insert(idx, frame);
            }
        }
    }

    /// Generate a sublist with the given range
    public List<CAFrame> SubarrayWithRange(NSRange range) {
        List<CAFrame> frames = new List<CAFrame>();
        // Iterate from first object in the NSRange to the last
        for (int i = range.location; i < (range.location + range.length); i++) {
            frames.Add(this._frameList[i]);
        }
        return frames;
    }

    /// Reverse all the frames in this range.
    public void ReverseFrames(NSRange fromRange) {
        DLog.Debug($"Reverse frames in range [{fromRange.location}:{fromRange.length}]");

        // Generate the actual frames that need reordering
        List<CAFrame> frames = SubarrayWithRange(fromRange);

        // Remove the frames
        RemoveFramesInternal(frames);

        // Reverse the array
        frames.Reverse();

        // Generate index array
        List<int> indexes = new List<int>();
        // The reversed frames go back into the same slots they came from. For example, A,B,C at
        // 3..5 become C,B,A at 3..5.
        for (int i = fromRange.location; i < (fromRange.location + fromRange.length); i++) {
            indexes.Add(i);
        }

        // Reinsert the new array back
        InsertFrames(frames, indexes);
    }

    /// Move the frames in the from the range to the toIndex.
    /// If the toIndex is after the end the frames are appended to the end.
    public void MoveFramesFrom(NSRange fromRange, int toIndex) {

        
        DLog.Debug($"Move frames in range [{fromRange.location}:{fromRange.length}] to:{toIndex}");

        // Generate the actual frames that need reordering
        List<CAFrame> frames = SubarrayWithRange(fromRange);

        // Remove the frames
        RemoveFramesInternal(frames);

        // The old range no longer exists so don't take it into account
        if (fromRange.location < toIndex) {
            // Removing the range shifts every later index down by its length, so a target past the
            // range is moved back by the same amount. For example, location 2, length 3 and
            // toIndex 8 give a new start of 5.
            toIndex -= fromRange.length;
        }

        // Compute the new range
        var newRange = new NSRange(toIndex, fromRange.length);

        // Generate index array
        List<int> indexes = new List<int>();
        for (int i = newRange.location; i < (newRange.location + newRange.length); i++) {
            indexes.Add(i);
        }

        // Insert the frames
        InsertFrames(frames, indexes);
    }

    public Dictionary<string, Object> Encode() {
        // Create the framelist dict.
        Dictionary<string, Object> dict = new Dictionary<string, object>() {
            { "FRAMELIST_INFO", "Framelist, (c)2010-13 Calvirix, LLC" },
            { "FRAMELIST_VERSION", 4.0 }
        };

        List<Object> frames = new List<object>();

        foreach (CAFrame frame in _frameList) {
            frames.Add(frame.encode());
        }

        dict.Add("FRAMELIST_DATA", frames);

        return dict;
    }
}
