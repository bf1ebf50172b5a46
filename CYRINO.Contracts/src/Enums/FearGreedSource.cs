/*
 * Where a fear and greed reading comes from; Cnn is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum FearGreedSource
{
    Cnn,
    Broker,
}
