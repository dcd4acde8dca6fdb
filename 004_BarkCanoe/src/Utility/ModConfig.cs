using BarkCanoe.Config;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace BarkCanoe.Utility
{
	internal class ModConfig
	{
		public BarkCanoeConfig BCConfig { get; set; }

		/// <summary>
		/// Pushes every setting into the world config; runs on the server after loading and on the
		/// client when the server's settings arrive.
		/// </summary>
		public void ReadConfig(ICoreAPI api, BarkCanoeConfig updatedConfig)
		{
			// fix the null updates
			if (updatedConfig == null)
				updatedConfig = new BarkCanoeConfig();

			float returnFloat;
			int returnInt;
			bool returnBool;

			// waterSpeedMultiplier
			returnFloat = (float)Math.Round(updatedConfig.BarkCanoeWaterSpeedMultiplier, 1);
			api.World.Config.SetFloat("BarkCanoeWaterSpeedMultiplier", returnFloat);

			// waterPassengerEffect
			returnFloat = (float)Math.Round(updatedConfig.BarkCanoeWaterPassengerEffect, 2);
			api.World.Config.SetFloat("BarkCanoeWaterPassengerEffect", returnFloat);

			// storageFlag
			returnInt = updatedConfig.BarkCanoeStorageFlag;
			api.World.Config.SetInt("BarkCanoeStorageFlag", returnInt);

			// health
			returnInt = updatedConfig.BarkCanoeHealth;
			api.World.Config.SetInt("BarkCanoeHealth", returnInt);

			// SetFullFrontSeatAP
			returnBool = updatedConfig.BarkCanoeSetFullFrontSeatAP;
			api.World.Config.SetBool("BarkCanoeSetFullFrontSeatAP", returnBool);

			// SetFullBackSeatAP
			returnBool = updatedConfig.BarkCanoeSetFullBackSeatAP;
			api.World.Config.SetBool("BarkCanoeSetFullBackSeatAP", returnBool);

			// SetResinEnable
			returnBool = updatedConfig.BarkCanoeSetResinEnable;
			api.World.Config.SetBool("BarkCanoeSetResinEnable", returnBool);

			// InvertBartTexture
			returnBool = updatedConfig.BarkCanoeInvertBartTexture;
			api.World.Config.SetBool("BarkCanoeInvertBartTexture", returnBool);

			// SetRopeable
			returnBool = updatedConfig.BarkCanoeSetRopeable;
			api.World.Config.SetBool("BarkCanoeSetRopeable", returnBool);		

			// Add barrels to boats / recipe
			returnBool = updatedConfig.BarkCanoeAddBarrelsToBoats;
			api.World.Config.SetBool("BarkCanoeAddBarrelsToBoats", returnBool);	

			// CanBeDestroyed
			returnBool = updatedConfig.BarkCanoeCanBeDestroyed;
			api.World.Config.SetBool("BarkCanoeCanBeDestroyed", returnBool);

			// DeepWaterSpeedReduction
			returnBool = updatedConfig.BarkCanoeDeepWaterSpeedReduction;
			api.World.Config.SetBool("BarkCanoeDeepWaterSpeedReduction", returnBool);
		}

		private void GenerateConfig(ICoreAPI api, BarkCanoeConfig previousConfig)
		{
			// Works on a copy; the tidied values are written to the file and become BCConfig, which
			// ReadConfig then applies.
			var bcConfig = new BarkCanoeConfig(previousConfig);

			// Rounds before clamping: 1.47 rounds to 1.5 and stays, 2.0 clamps to 1.5, 0.2 clamps
			// to 0.5.
			bcConfig.BarkCanoeWaterSpeedMultiplier = (float)Math.Clamp(Math.Round(bcConfig.BarkCanoeWaterSpeedMultiplier, 1), 0.5, 1.5); // ensure the speed is between 0.5 and 1.5
			// 0.666 rounds to 0.67; a negative value becomes 0.00 and anything above 1 becomes
			// 1.00.
			bcConfig.BarkCanoeWaterPassengerEffect = (float)Math.Clamp(Math.Round(bcConfig.BarkCanoeWaterPassengerEffect, 2), 0.00f, 1.00f); // ensure the effect is between 0.00 and 1.00
    
			// Any value other than 2 is replaced with 259, so a file holding 0, 1 or 300 is saved
			// back as 259.
			if (bcConfig.BarkCanoeStorageFlag != 2) 
				bcConfig.BarkCanoeStorageFlag = 259;

			// generate the config with the updated settings
			api.StoreModConfig<BarkCanoeConfig>(bcConfig, "barkcanoeconfig.json");
			BCConfig = bcConfig;
		}

		private void GenerateConfig(ICoreAPI api)
		{
			api.StoreModConfig<BarkCanoeConfig>(new BarkCanoeConfig(), "barkcanoeconfig.json");
		}

		public void ReadConfigServer(ICoreServerAPI api)
		{
			try
			{
				// LoadModConfig returns null when the file is absent, which takes the branch that
				// writes defaults.
				BCConfig = LoadConfig(api);

				if (BCConfig == null)
				{
					GenerateConfig(api);
					BCConfig = LoadConfig(api);
				}
				else
				{
					// store the tidied config if it wasn't null
					GenerateConfig(api, BCConfig);
				}
			}
			catch (Exception e)
			{
				api.Logger.Error("Could not load barkcanoeconfig.json, using default settings: {0}", e);
				BCConfig = new BarkCanoeConfig();
			}

			// apply the config to the world config
			ReadConfig(api, BCConfig);
		}

		private BarkCanoeConfig LoadConfig(ICoreAPI api)
		{
			return api.LoadModConfig<BarkCanoeConfig>("barkcanoeconfig.json");
		}
	}
}
