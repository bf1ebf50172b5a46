using System.Runtime.CompilerServices;
using System.Threading.Channels;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Ctrader.DtoMappings;

namespace CYRINO.Ctrader;

/// The account part of CtraderApiClient.
public sealed partial class CtraderApiClient
{
    /// Reports the account PnL changes: one value on subscription, then one on each change of the unrealized PnL.
    public async IAsyncEnumerable<AccountPnlDto> WatchPnlAsync(
        string? account, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        // A different or null account yields nothing, because the session serves only its own
        // account.
        if (account != session.Account)
        {
            yield break;
        }

        // Subscribed before the prime, so the changes made meanwhile are not missed.
        var changes = session.AccountChanged.Subscribe();
        try
        {
            // The prime fills the account state; changes queued during it are already part of that
            // state.
            await StartAccountAsync(session, cancellationToken);

            double? lastReported = null;
            var reportedFirst = false;
            while (changes.Reader.TryRead(out _))
            {
                // Drained: the state already holds their result.
            }

            while (true)
            {
                AccountPnlDto pnl;
                // The state is read under the account lock so a change cannot land halfway through
                // the computation.
                using (session.AccountLock.EnterScope())
                {
                    pnl = session.AccountState.GetPnl();
                }

                // The first value is always reported; later ones only when the unrealized PnL
                // differs, so changes to other fields give no report.
                if (!reportedFirst || pnl.UnrealizedPnl != lastReported)
                {
                    reportedFirst = true;
                    lastReported = pnl.UnrealizedPnl;
                    yield return pnl;
                }

                // A completed channel ends the stream without an error.
                if (!await changes.Reader.WaitToReadAsync(cancellationToken))
                {
                    yield break;
                }

                // Coalesced: several changes made while the PnL was computed give one following report.
                while (changes.Reader.TryRead(out _))
                {
                }
            }
        }
        finally
        {
            session.AccountChanged.Unsubscribe(changes);
        }
    }
}
