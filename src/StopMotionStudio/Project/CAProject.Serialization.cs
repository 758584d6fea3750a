using System;
using System.Collections.Generic;
using Windows.Data.Json;
using Windows.Storage.Streams;

namespace StopMotionStudio.Project
{
    /// <summary>
    /// <para>Interface implemented by all StopMotion2 classes that can be serialized.</para>
    /// <para>Each must implement Encode() which will serialize them as a JSON dictionary.</para>
    /// <para>All classes should also have a constructor that takes a JSON dictionary reconstitutes its state. (We don't have a protocol to enforce that either). NOTE: Entries may be missing. Classes should leave those at defaults.</para>
    /// </summary>
    public interface CAInterfaceSerializable
    {
        /// <summary>
        /// Serialize a class as a JSON dictionary.
        /// </summary>
        /// <returns>A dictionary that can be serialized into JSON.</returns>
        Dictionary<String, object> Encode();
    }
}
