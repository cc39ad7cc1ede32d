// Stand-in for Master Server Toolkit's rooms (the room and master server, not rebuilt): a room's options, its
// controller on the game server, and the room info a client joined with.
using System;
using System.Collections.Generic;

namespace MasterServerToolkit.MasterServer
{
    [Serializable]
    public class MstProperties
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void Set(string key, bool value) => _values[key] = value.ToString();
        public void Set(string key, string value) => _values[key] = value;
        public bool AsBool(string key, bool defValue = false) => _values.TryGetValue(key, out var v) ? bool.Parse(v) : defValue;
        public string AsString(string key, string defValue = "") => _values.TryGetValue(key, out var v) ? v : defValue;
    }

    [Serializable]
    public class RoomOptions
    {
        public bool IsPublic;
        public string Password = "";
        public MstProperties CustomOptions = new MstProperties();
    }

    public class RoomController
    {
        public RoomController(RoomOptions options) => Options = options;
        public RoomOptions Options { get; }
    }

    [Serializable]
    public class GameInfoPacket
    {
        public MstProperties Properties = new MstProperties();
    }
}
