namespace pelneza.Net_Modle
{
    /// <summary>
    /// Status of ExchangVIPView's callback, sent as its int.
    /// </summary>
    public enum ExchangeVipCallbackStatus
    {
        Succeed,
        Failed,
        Close
    }
}
