// Extra asset spawned with an edited item (the asset panel's name for the brush value): CMapEditor.V.
global using EExtraSpawn = CMapEditor.V;
