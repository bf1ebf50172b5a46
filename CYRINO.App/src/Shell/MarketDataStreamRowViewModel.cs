/*
 * Holds the display data for one row in the market data streams list. The contract, kind and owner
 * texts are computed once from the stream when the row is built, and the start time arrives
 * already formatted by the caller. AgeText is the only value that changes afterwards, and it is
 * set from outside on each refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Shell
{
    /// <summary>
    /// Forms the <see cref="MarketDataStreamRowViewModel"/> type.
    /// </summary>
    public partial class MarketDataStreamRowViewModel : ObservableObject
    {
        public MarketDataStreamRowViewModel(MarketDataStreamDto stream, string sinceText)
        {
            Stream = stream;
            ContractText = MarketDataStreamHelpers.GetContractText(stream);
            KindText = MarketDataStreamHelpers.GetKindText(stream);
            OwnerText = MarketDataStreamHelpers.GetOwnerText(stream);
            SinceText = sinceText;
        }

        public MarketDataStreamDto Stream { get; }
        public string ContractText { get; }
        public string KindText { get; }
        public string OwnerText { get; }
        public string SinceText { get; }

        /// <summary>
        /// Observable so the age column updates in place without the row being replaced.
        /// </summary>
        [ObservableProperty]
        private string _ageText = string.Empty;
    }
}
