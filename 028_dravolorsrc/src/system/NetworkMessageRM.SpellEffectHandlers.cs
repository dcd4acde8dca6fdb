using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API;
using dravolor.src.client;
using dravolor.src.common.entity;

namespace dravolor.src.system
{
    /// <summary>
    /// The class that controls all the network messages for the whole mod.
    /// </summary>
    public partial class NetworkMessageRM
    {


        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------

        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------

        // Entity Dummy Spell Effects
        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectBlockPos  (IPlayer fromPlayer, PCEntityDummySpellEffectBlockPos networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));

            if (entityType == null) return;

            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);

            if (entity == null) return;

            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputIntPosX + 0.5,
                Y = networkMessage.inputIntPosY,
                Z = networkMessage.inputIntPosZ + 0.5
            };

            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;

            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;

            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);

            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectBlockPos  (PCEntityDummySpellEffectBlockPos networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectVec3f (IPlayer fromPlayer, PCEntityDummySpellEffectVec3f networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);
            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputFloatPosX,
                Y = networkMessage.inputFloatPosY,
                Z = networkMessage.inputFloatPosZ
            };
            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;
            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);
            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectVec3f (PCEntityDummySpellEffectVec3f networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectEntityPos (IPlayer fromPlayer, PCEntityDummySpellEffectEntityPos networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);
            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputDoublePosX,
                Y = networkMessage.inputDoublePosY,
                Z = networkMessage.inputDoublePosZ
            };
            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;
            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.SpellcastingStop = networkMessage.inputBooleanSpellcastingStop;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;
            entityDummySpellEffectsRM.EntityToAttachTo = networkMessage.inputLongEntityID;
            entityDummySpellEffectsRM.EntityPlayerToAttachTo = networkMessage.inputStringEntityPlayerToAttachTo;
            entityDummySpellEffectsRM.SpecificSpellID = networkMessage.inputStringSpecificSpellID;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);
            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectEntityPos (PCEntityDummySpellEffectEntityPos networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectEntityPosCastingGenericSpell (IPlayer fromPlayer, PCEntityDummySpellEffectEntityPosCastingGenericSpell networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffectscastinggeneric-" + networkMessage.inputStringEssenceSpellType));
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);
            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputDoublePosX,
                Y = networkMessage.inputDoublePosY,
                Z = networkMessage.inputDoublePosZ
            };
            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetPosWithDimension(entity.Pos.XYZ);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;
            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.SpellcastingStop = networkMessage.inputBooleanSpellcastingStop;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;
            entityDummySpellEffectsRM.EntityToAttachTo = networkMessage.inputLongEntityID;
            entityDummySpellEffectsRM.EntityPlayerToAttachTo = networkMessage.inputStringEntityPlayerToAttachTo;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);
            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectEntityPosCastingGenericSpell (PCEntityDummySpellEffectEntityPosCastingGenericSpell networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        /// <summary>
        /// The Server gets the packet from the client
        /// </summary>
        public static void ServerPacketEntityDummySpellEffectEntityPosCastingAOESpell (IPlayer fromPlayer, PCEntityDummySpellEffectEntityPosCastingAOESpell networkMessage)
        {
            EntityProperties entityType = fromPlayer.Entity.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffectscastingaoe-" + networkMessage.inputStringEssenceSpellType));
            Entity entity = fromPlayer.Entity.World.ClassRegistry.CreateEntity(entityType);
            Vec3d entityPosVec3dOverwrite = new Vec3d()
            {
                X = networkMessage.inputDoublePosX,
                Y = networkMessage.inputDoublePosY,
                Z = networkMessage.inputDoublePosZ
            };
            entity.Pos.SetPos(entityPosVec3dOverwrite);
            entity.Pos.SetFrom(entity.Pos);
            entity.World = fromPlayer.Entity.World;
            EntityDummySpellEffectsRM entityDummySpellEffectsRM = entity as EntityDummySpellEffectsRM;
            entityDummySpellEffectsRM.SpellcastingStop = networkMessage.inputBooleanSpellcastingStop;
            entityDummySpellEffectsRM.TimeToLive = networkMessage.inputFloatTimeToLive;
            entityDummySpellEffectsRM.EntityToAttachTo = networkMessage.inputLongEntityID;
            entityDummySpellEffectsRM.EntityPlayerToAttachTo = networkMessage.inputStringEntityPlayerToAttachTo;
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", networkMessage.inputStringWatchedAttribute);
            fromPlayer.Entity.World.SpawnEntity(entity);
        }

        /// <summary>
        /// The Client gets the packet from the server
        /// </summary>
        public static void ClientPacketEntityDummySpellEffectEntityPosCastingAOESpell (PCEntityDummySpellEffectEntityPosCastingAOESpell networkMessage)
        {
            // ***OPTIONAL*** - This is if you need to send stuff back to the client, right now not used, so left blank
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Temporal Stability Drain

        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Player Unlock Specific Spells

        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Block Growth Solvation Change Spell

        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Block Growth Fertilization Change Spell

        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Block Growth Hydrate Change Spell

        //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
        // Spawn Item Stack and Remove Item in Hand

    }
    //--------------------------------------------------------------------------------------------------------------------------------------------------------------------------------
}
