namespace IBKR.Net.Protocol;

/// <summary>Where the request id sits in the incoming messages that carry one.</summary>
public static class IncomingMessageIds
{
    public static int? RequestIdIndex(string messageId) => messageId switch
    {
        "10" or "11" or "17" or "21" or "75" or "76" or "81" or "83" or "84" or "86" or "87"
            or "94" or "95" or "96" or "97" or "98" or "99" or "104" or "105" => 1,
        "1" or "2" or "12" or "13" or "45" or "46" or "50" or "52" or "55" or "57" or "58"
            or "63" or "64" => 2,
        _ => null,
    };
}
