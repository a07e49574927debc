// Asset pack (the asset panel's name for the brush sub type): CMapEditor.v.
global using EAssetPack = CMapEditor.v;
