/// <summary>
/// Was named only by the alias "using B = CBaseDesc;" of MobDesc.cs, which no longer exists; no
/// member of it was ever used.
/// </summary>
class CBaseDesc
{
}
