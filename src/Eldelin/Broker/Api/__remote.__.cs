namespace Eldelin.Broker.Api
{
}
