/*
 * Where an account day's figures came from: the broker or a Flex report.
 */
namespace CYRINO.Contracts.Enums;

public enum AccountDaySource
{
    Broker,
    Flex,
}
