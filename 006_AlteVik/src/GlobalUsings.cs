// The host namespaces that the WallHook files use without a using of their own.
global using HarmonyLib;
global using Vintagestory.API.Client;
global using Vintagestory.API.Common;
global using Vintagestory.API.Datastructures;
global using Vintagestory.API.MathTools;
global using Vintagestory.GameContent;
global using Vintagestory.API.Config;
global using Vintagestory.API.Util;
