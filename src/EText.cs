// EText is the readable name of the text-code enum c.b: CMenuSys.GetText(EText) is called with c.b codes.
global using EText = c.b;
