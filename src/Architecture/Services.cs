namespace Architecture.Services
{
}
