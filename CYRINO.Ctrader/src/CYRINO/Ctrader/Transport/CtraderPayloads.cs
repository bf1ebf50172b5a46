/*
 * Builds, once at type load, a two-way map between cTrader message CLR types and their numeric
 * payload type, then uses it to wrap messages in a ProtoMessage envelope and to parse envelopes
 * back. The mapping is discovered by reflection over the two Open API protobuf file descriptors
 * rather than listed by hand.
 */
using System.Collections.Frozen;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace CYRINO.Ctrader.Transport;

internal static class CtraderPayloads
{
    private static readonly FrozenDictionary<uint, MessageParser> Parsers;
    private static readonly FrozenDictionary<Type, uint> Ids;

    static CtraderPayloads()
    {
        var parsers = new Dictionary<uint, MessageParser>();
        var ids = new Dictionary<Type, uint>();

        foreach (FileDescriptor file in new[] { OpenApiCommonMessagesReflection.Descriptor, OpenApiMessagesReflection.Descriptor })
        {
            foreach (MessageDescriptor descriptor in file.MessageTypes)
            {
                if (descriptor.Name == "ProtoMessage") continue;

                FieldDescriptor? field = descriptor.FindFieldByNumber(1);
                // Only messages whose field 1 is an enum named payloadType are mapped; the others
                // get no id and cannot be wrapped.
                if (field is null ||
                    field.Name != "payloadType" ||
                    field.FieldType != FieldType.Enum)
                {
                    continue;
                }

                // The id is read from a freshly created instance, so it is the value a new message
                // carries for payloadType.
                var message = (IMessage)Activator.CreateInstance(descriptor.ClrType)!;
                uint id = Convert.ToUInt32(field.Accessor.GetValue(message));

                // If two messages share an id, the later one's parser replaces the earlier.
                parsers[id] = descriptor.Parser;
                ids[descriptor.ClrType] = id;
            }
        }

        Parsers = parsers.ToFrozenDictionary();
        Ids = ids.ToFrozenDictionary();
    }

    public static uint GetId(IMessage message) =>
        Ids.TryGetValue(message.GetType(), out uint id)
            ? id
            : throw new ArgumentException(
                $"{message.GetType().Name} is not a cTrader message.",
                nameof(message));

    public static uint GetId<T>()
        where T : IMessage =>
        Ids[typeof(T)];

    public static ProtoMessage Wrap(IMessage message, string? clientMsgId = null)
    {
        var wrapper = new ProtoMessage
        {
            PayloadType = GetId(message),
            Payload = message.ToByteString()
        };

        if (clientMsgId is not null) wrapper.ClientMsgId = clientMsgId;
        return wrapper;
    }

    /// <summary>
    /// An unknown payload type returns null instead of throwing, unlike GetId for an unmapped type.
    /// </summary>
    public static IMessage? Unwrap(ProtoMessage wrapper) =>
        Parsers.TryGetValue(wrapper.PayloadType, out MessageParser? parser)
            ? parser.ParseFrom(wrapper.Payload)
            : null;
}
