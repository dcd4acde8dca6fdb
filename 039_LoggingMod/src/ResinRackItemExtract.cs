namespace LoggingMod
{
}
