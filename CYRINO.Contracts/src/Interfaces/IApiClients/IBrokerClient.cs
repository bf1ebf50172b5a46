/*
 * One broker client combining the session, instrument, quote, depth, history, account and trading
 * interfaces.
 */
namespace CYRINO.Contracts.Interfaces.IApiClients;

public interface IBrokerClient : IBrokerSession, IInstrumentClient, IQuoteClient, IDepthClient, IHistoryClient, IAccountClient, ITradingClient
{
}
