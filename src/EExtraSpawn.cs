// Extra asset spawned with an edited item; the editor stores it as a number.
internal enum EExtraSpawn
{
}
