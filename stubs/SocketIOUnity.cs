// Stand-in for the SocketIOUnity package (the SocketIOUnity wrapper class), for the
// SocketIOClient.Newtonsoft.Json package (NewtonsoftJsonSerializer) and for the EngineIO
// version constants, over the real SocketIOClient 3.0.6 (whose options take EIO as an int).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SocketIOClient;
using SocketIOClient.JsonSerializer;

public class SocketIOUnity : SocketIOClient.SocketIO
{
    public SocketIOUnity(Uri uri, SocketIOOptions options) : base(uri, options)
    {
    }

    // Fire and forget: the event is sent on SocketIOClient's own threads.
    public void Emit(string eventName, params object[] data)
    {
        _ = EmitAsync(eventName, data);
    }
}

namespace SocketIOClient
{
    public static class EngineIO
    {
        public const int V4 = 4;
    }
}

namespace SocketIOClient.Newtonsoft.Json
{
    // Writes the emitted arguments and reads the received ones with Newtonsoft.Json, so
    // GetValue<JToken>() and classes with public fields both work.
    public class NewtonsoftJsonSerializer : IJsonSerializer
    {
        public JsonSerializeResult Serialize(object[] data)
        {
            return new JsonSerializeResult { Json = JsonConvert.SerializeObject(data), Bytes = new List<byte[]>() };
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public T Deserialize<T>(string json, IList<byte[]> incomingBytes)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
