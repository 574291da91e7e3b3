namespace Brarovo.Front.Api.MivoZo
{
}
