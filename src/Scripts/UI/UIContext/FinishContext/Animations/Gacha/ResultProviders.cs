namespace ResultProviders
{
}
