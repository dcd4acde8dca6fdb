/*
 * Draws a spinning, glowing ring mesh at the feet of each entity that is channeling a spell, and
 * for area spells a spell icon that turns to face the camera above its head. The constructor
 * builds one GPU mesh per ring code from a shape file and a texture set chosen by matching
 * substrings of that code. StartEffect and StopEffect add or remove one timed entry per entity.
 * Each render frame counts every entry down, advances its angle and draws it, removing entries
 * whose time ran out or whose entity is gone or dead. Dispose frees the GPU meshes.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;
using dravolor.src.system.interfaces;
using dravolor.src.system.renderer;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.client.renderer
{
    /// <summary>
    /// Holds two tables: live effects keyed by entity and prebuilt ring meshes keyed by effect
    /// code. An effect only draws when its EffectCode exactly equals one of the mesh keys.
    /// </summary>
    public class ChannelingRingRendererRM : ISpellCastingEffectRendererRM
    {
        private readonly ICoreClientAPI capi;
        /// <summary>
        /// At most one live effect per entity id; starting a second effect for the same entity
        /// overwrites the first.
        /// </summary>
        private readonly Dictionary<long, SpellCastingEffectRM> activeEffects = new();
        /// <summary>
        /// Filled once by the constructor and read on every frame; the keys are the enum names
        /// registered in LoadChannelingRingMeshes.
        /// </summary>
        private readonly Dictionary<string, ChannelingRingMeshRM> channelingRingMeshes = new();

        /// <summary>
        /// Shared by every draw call, so each RenderEffectMesh call must reset it with Identity
        /// before building its transform.
        /// </summary>
        private readonly Matrixf modelMatrix = new();

        /// <summary>
        /// Passed as the name to every ContainedTextureSource and TesselateShape call in this
        /// class.
        /// </summary>
        public static string NAME { get; } = "SpellCastingEffectRendererRM";
        public string EffectCode => "channelingring";
        /// <summary>
        /// Runs after the order-independent transparency pass, so the rings are drawn on top of
        /// already composed translucent geometry.
        /// </summary>
        public EnumRenderStage RenderStage => EnumRenderStage.AfterOIT;
        public double RenderOrder => 0.81;
        public int RenderRange => 128;
        private bool testLogged = false;

        /// <summary>
        /// All ring meshes are tesselated and uploaded here, so the client API's assets, entity
        /// atlas and renderer must be usable when this is constructed.
        /// </summary>
        public ChannelingRingRendererRM(ICoreClientAPI capiIn)
        {
            capi = capiIn;
            LoadChannelingRingMeshes();
        }

        public void StartEffect(long entityIdIn, string effectCodeIn, float durationIn, string spellidIn)
        {
            // A null, empty or whitespace code is ignored and any running effect for that entity
            // is left untouched.
            if (string.IsNullOrWhiteSpace(effectCodeIn))
            {
                return;
            }

            // A repeat start for the same entity restarts the entry in place: code, duration and
            // SpellId are replaced and rotation goes back to zero.
            if (activeEffects.TryGetValue(entityIdIn, out SpellCastingEffectRM effect))
            {
                effect.EffectCode = effectCodeIn;
                effect.SpellId = spellidIn;
                effect.DurationRemaining = durationIn;
                effect.RotationDegrees = 0f;
                return;
            }

            SpellCastingEffectRM newEffect = new()
            {
                EntityId = entityIdIn,
                EffectCode = effectCodeIn,
                DurationRemaining = durationIn,
                RotationDegrees = 0f,
                SpellId = spellidIn
            };

            // Add cannot throw here because TryGetValue above proved the key is absent.
            activeEffects.Add(entityIdIn, newEffect);
        }

        public void StopEffect(long entityIdIn)
        {
            // Removing an id that has no effect does nothing, so this can be called
            // unconditionally.
            activeEffects.Remove(entityIdIn);
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Fast exit for the common case where nobody is channeling.
            if (activeEffects.Count == 0)
            {
                return;
            }

            // Created lazily so a frame with no expirations allocates nothing. Removal waits until
            // after the loop because changing a Dictionary while enumerating it throws.
            List<long> expiredEntityIds = null;

            foreach (var entry in activeEffects)
            {
                SpellCastingEffectRM effect = entry.Value;
                Entity castingEntity = capi.World.GetEntityById(effect.EntityId);

                // An entity that has unloaded or died loses its ring immediately, without counting
                // down or drawing this frame.
                if (castingEntity is null || !castingEntity.Alive)
                {
                    expiredEntityIds ??= new();
                    expiredEntityIds.Add(effect.EntityId);
                    continue;
                }

                // DurationRemaining is in the same unit as deltaTime, seconds. Example: 3 seconds
                // at 60 frames per second lasts about 180 frames.
                effect.DurationRemaining -= deltaTime;

                // Expiry is tested before drawing, so the frame that reaches zero draws nothing.
                if (effect.DurationRemaining <= 0f)
                {
                    expiredEntityIds ??= new();
                    expiredEntityIds.Add(effect.EntityId);
                    continue;
                }

                // Reassigned on every frame, so any speed set elsewhere is overwritten here. At 45
                // degrees per second one full turn takes 8 seconds.
                effect.RotationSpeed = 45.0f;

                // Speed up AoE effect
                if (effect.EffectCode.Contains(ESpellNames.transmutation1.ToString())
                    || effect.EffectCode.Contains(ESpellNames.transmutation2.ToString())
                    || effect.EffectCode.Contains(ESpellNames.transmutation3.ToString())
                    || effect.EffectCode.Contains(ESpellNames.serenity1.ToString())
                    || effect.EffectCode.Contains(ESpellNames.serenity2.ToString())
                    || effect.EffectCode.Contains(ESpellNames.entropy1.ToString()))
                {
                    // Codes containing one of these spell names turn at 75 degrees per second, a
                    // full turn in 4.8 seconds. Contains is a substring test, so any code
                    // embedding these names qualifies.
                    effect.RotationSpeed = 75.0f;
                }

                // Example: at 0.016 seconds per frame and 45 degrees per second the angle grows by
                // 0.72 degrees.
                effect.RotationDegrees += effect.RotationSpeed * deltaTime;

                // Keeps the angle inside 0 to 360 by subtracting one turn. Example: 359.5 + 0.72 =
                // 360.22 becomes 0.22.
                if (effect.RotationDegrees >= 360f)
                {
                    effect.RotationDegrees -= 360f;
                }

                RenderEffect(castingEntity, effect, deltaTime);
            }

            // Removed only after enumeration has ended; see the note on expiredEntityIds.
            if (expiredEntityIds is not null)
            {
                foreach (long entityId in expiredEntityIds)
                {
                    activeEffects.Remove(entityId);
                }
            }
        }

        /// <summary>
        /// Each key is an enum member name, and the same string must arrive as the effect code in
        /// StartEffect for that ring to draw. Adding a ring means registering it here and giving it
        /// a texture branch in GetTexturesForEffect.
        /// </summary>
        private void LoadChannelingRingMeshes()
        {
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringtransmutation1.ToString(), "shapes/renderers/channelingrings/channelingring-transmutation1-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringtransmutation2.ToString(), "shapes/renderers/channelingrings/channelingring-transmutation2-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringtransmutation3.ToString(), "shapes/renderers/channelingrings/channelingring-transmutation3-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringserenity1.ToString(), "shapes/renderers/channelingrings/channelingring-serenity1-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringserenity2.ToString(), "shapes/renderers/channelingrings/channelingring-serenity2-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringentropy1.ToString(), "shapes/renderers/channelingrings/channelingring-entropy1-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetlight1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-light-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetneutral1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-neutral-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetdark1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-dark-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetlightevocation1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-light-evocation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetlightalteration1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-light-alteration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetlightincantation1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-light-incantation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetlightconjuration1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-light-conjuration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetneutralevocation1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-neutral-evocation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetneutralalteration1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-neutral-alteration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetneutralincantation1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-neutral-incantation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetneutralconjuration1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-neutral-conjuration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetdarkevocation1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-dark-evocation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetdarkalteration1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-dark-alteration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetdarkincantation1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-dark-incantation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsingletargetdarkconjuration1.ToString(), "shapes/renderers/channelingrings/singletarget/channelingring-singletarget-dark-conjuration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectlight1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-light-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectneutral1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-neutral-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectdark1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-dark-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectlightevocation1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-light-evocation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectlightalteration1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-light-alteration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectlightincantation1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-light-incantation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectlightconjuration1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-light-conjuration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectneutralevocation1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-neutral-evocation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectneutralalteration1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-neutral-alteration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectneutralincantation1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-neutral-incantation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectneutralconjuration1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-neutral-conjuration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectdarkevocation1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-dark-evocation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectdarkalteration1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-dark-alteration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectdarkincantation1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-dark-incantation-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringareaofeffectdarkconjuration1.ToString(), "shapes/renderers/channelingrings/areaofeffect/channelingring-areaofeffect-dark-conjuration-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringsummoncompanion1.ToString(), "shapes/renderers/channelingrings/channelingring-summoncompanion1-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringrecallcompanion1.ToString(), "shapes/renderers/channelingrings/channelingring-recallcompanion1-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringdismisscompanion1.ToString(), "shapes/renderers/channelingrings/channelingring-dismisscompanion1-1.json");
            LoadChannelingRingMesh(EnumCustomMagicRenderers.channelingringunbindcompanionvessel1.ToString(), "shapes/renderers/channelingrings/channelingring-unbindcompanionvessel1-1.json");
        }

        /// <summary>
        /// Loads the shape, resolves its textures into the entity atlas, tesselates it and uploads
        /// the result under effectCodeIn. Any failure logs an error and returns without adding a
        /// key, so effects with that code later draw nothing.
        /// </summary>
        private void LoadChannelingRingMesh(string effectCodeIn, string shapePathIn)
        {
            AssetLocation shapeLocation = new AssetLocation("dravolor", shapePathIn);

            // The second argument asks TryGet to load the asset's data, which ToObject below
            // reads.
            IAsset shapeAsset = capi.Assets.TryGet(shapeLocation, true);
            if (shapeAsset is null)
            {
                capi.Logger.Error("Could not load channeling-ring shape: {0}", shapeLocation);
                return;
            }

            // Deserializes the shape JSON into a Shape object.
            Shape shape = shapeAsset.ToObject<Shape>();
            if (shape is null)
            {
                capi.Logger.Error("Channeling-ring shape was null: {0}", shapeLocation);
                return;
            }

            // The texture set depends only on substrings of the effect code; see
            // GetTexturesForEffect.
            Dictionary<string, AssetLocation> channelingRingTextures = GetTexturesForEffect(effectCodeIn);

            // Maps the texture codes named in the shape to the files chosen above and places them
            // in the entity texture atlas.
            ContainedTextureSource texSource = new ContainedTextureSource(
                capi,
                capi.EntityTextureAtlas,
                channelingRingTextures,
                NAME
            );

            TextureAtlasPosition texMagicArray1 = texSource["magicarray1"];
            TextureAtlasPosition texMagicArray2 = texSource["magicarray2"];
            TextureAtlasPosition texMagicArray3 = texSource["magicarray3"];
            TextureAtlasPosition texMagicArray4 = texSource["magicarray4"];

            // Only the first slot decides whether loading continues; a missing magicarray1 stops
            // this mesh from being built.
            if (texMagicArray1 is null)
            {
                capi.Logger.Error("Could not get texture atlas position for channeling-ring effect '{0}'.", effectCodeIn);
                return;
            }

            // The tesselator asks texSource for each face's texture code to find its atlas
            // position.
            capi.Tesselator.TesselateShape(
                NAME,
                shape,
                out MeshData mesh,
                texSource
            );

            // An empty mesh is never uploaded, so every stored mesh has at least one vertex.
            if (mesh is null || mesh.VerticesCount == 0)
            {
                capi.Logger.Error("Channeling-ring shape made an empty mesh for effect '{0}'.", effectCodeIn);
                return;
            }

            // A multi-texture mesh keeps one sub-mesh per atlas texture, which RenderEffect draws
            // one by one.
            MultiTextureMeshRef meshRef = capi.Render.UploadMultiTextureMesh(mesh);

            // When a code is loaded twice, the older GPU mesh is disposed before its entry is
            // replaced, so it does not stay in GPU memory.
            if (channelingRingMeshes.TryGetValue(effectCodeIn, out ChannelingRingMeshRM existingMesh))
            {
                existingMesh.MeshRef?.Dispose();
            }

            channelingRingMeshes[effectCodeIn] = new ChannelingRingMeshRM
            {
                MeshRef = meshRef
            };
        }

        /// <summary>
        /// Branches are tested top to bottom and the first match wins, so the specific spell names
        /// must stay ahead of the generic singletarget and areaofeffect checks. Every branch fills
        /// the four magicarray slots and the final line always adds "default".
        /// </summary>
        private Dictionary<string, AssetLocation> GetTexturesForEffect(string effectCodeIn)
        {
            Dictionary<string, AssetLocation> textures = new();

            // Example: the code made from channelingringtransmutation1 contains "transmutation1",
            // so it takes this branch and its slots 3 and 4 point to "default".
            if (effectCodeIn.Contains(ESpellNames.transmutation1.ToString()))
            {
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray1-transmutation1-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray2-transmutation1-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains(ESpellNames.transmutation2.ToString()))
            {
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray1-transmutation2-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray2-transmutation2-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains(ESpellNames.transmutation3.ToString()))
            {
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray1-transmutation3-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray2-transmutation3-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains(ESpellNames.serenity1.ToString()))
            {
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray1-serenity1-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray2-serenity1-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains(ESpellNames.serenity2.ToString()))
            {
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray1-serenity2-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray2-serenity2-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains("entropy"))
            {
                // A plain "entropy" substring is tested here, so every code containing that word
                // shares these textures.
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray1-entropy1-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/innate/magicarray2-entropy1-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains("summoncompanion"))
            {
                // The companion rings take their two textures from the "specific" folder and fill
                // slots 3 and 4 with "default".
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/specific/magicarray1-summoncompanion1-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/specific/magicarray2-summoncompanion1-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains("recallcompanion"))
            {
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/specific/magicarray1-recallcompanion1-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/specific/magicarray2-recallcompanion1-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains("dismisscompanion"))
            {
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/specific/magicarray1-dismisscompanion1-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/specific/magicarray2-dismisscompanion1-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains("unbindcompanionvessel"))
            {
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/specific/magicarray1-unbindcompanionvessel1-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/specific/magicarray2-unbindcompanionvessel1-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "default");
                textures["magicarray4"] = new AssetLocation("dravolor", "default");
            }

            else if (effectCodeIn.Contains(ESingleTargetAoE.singletarget.ToString()))
            {
                // Inside the singletarget branch the element is picked by substring in the order
                // light, neutral, dark. Example: channelingringsingletargetdarkevocation1 contains
                // "singletarget" and "dark" but not "light" or "neutral", so it gets the dark set.
                if (effectCodeIn.Contains(ESpellElements.light.ToString()))
                {
                    textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray1-light-1");
                    textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray2-light-1");
                    textures["magicarray3"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray3-light-1");
                    textures["magicarray4"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray4-light-1");
                }

                else if (effectCodeIn.Contains(ESpellElements.neutral.ToString()))
                {
                    textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray1-neutral-1");
                    textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray2-neutral-1");
                    textures["magicarray3"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray3-neutral-1");
                    textures["magicarray4"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray4-neutral-1");
                }

                else if (effectCodeIn.Contains(ESpellElements.dark.ToString()))
                {
                    textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray1-dark-1");
                    textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray2-dark-1");
                    textures["magicarray3"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray3-dark-1");
                    textures["magicarray4"] = new AssetLocation("dravolor", "renderers/channelingrings/singletarget/magicarray4-dark-1");
                }
            }

            else if (effectCodeIn.Contains(ESingleTargetAoE.areaofeffect.ToString()))
            {
                // Same element matching as the single-target branch, but the files come from the
                // areaofeffect folder.
                if (effectCodeIn.Contains(ESpellElements.light.ToString()))
                {
                    textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray1-light-1");
                    textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray2-light-1");
                    textures["magicarray3"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray3-light-1");
                    textures["magicarray4"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray4-light-1");
                }

                else if (effectCodeIn.Contains(ESpellElements.neutral.ToString()))
                {
                    textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray1-neutral-1");
                    textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray2-neutral-1");
                    textures["magicarray3"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray3-neutral-1");
                    textures["magicarray4"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray4-neutral-1");
                }

                else if (effectCodeIn.Contains(ESpellElements.dark.ToString()))
                {
                    textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray1-dark-1");
                    textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray2-dark-1");
                    textures["magicarray3"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray3-dark-1");
                    textures["magicarray4"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray4-dark-1");
                }
            }

            else // Innate and all Summons
            {
                // Codes that match none of the branches above get the neutral area-of-effect
                // textures.
                textures["magicarray1"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray1-neutral-1");
                textures["magicarray2"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray2-neutral-1");
                textures["magicarray3"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray3-neutral-1");
                textures["magicarray4"] = new AssetLocation("dravolor", "renderers/channelingrings/areaofeffect/magicarray4-neutral-1");
            }

            // Added after every branch, so the "default" texture code always has an entry.
            textures["default"] = new AssetLocation("dravolor", "default");

            return textures;
        }

        /// <summary>
        /// Draws every sub-mesh of the ring, then the spell icon when the code contains
        /// "areaofeffect". Codes with no built mesh return before anything is drawn, even the icon.
        /// </summary>
        private void RenderEffect(
            Entity castingEntityIn,
            SpellCastingEffectRM effectIn,
            float deltaTimeIn
        )
        {
            if (!channelingRingMeshes.TryGetValue(effectIn.EffectCode, out ChannelingRingMeshRM channelingMesh))
            {
                return;
            }

            // meshrefs and textureids are parallel arrays, so index i pairs each sub-mesh with its
            // own atlas texture.
            for (int i = 0; i < channelingMesh.MeshRef.meshrefs.Length; i++)
            {
                // The ring uses the effect's own HeightOffset and Scale and turns with
                // RotationDegrees.
                RenderEffectMesh(castingEntityIn, effectIn, channelingMesh.MeshRef.meshrefs[i],
                                 channelingMesh.MeshRef.textureids[i], effectIn.HeightOffset, effectIn.Scale, false);
            }

            if (effectIn.EffectCode.Contains(ESingleTargetAoE.areaofeffect.ToString()))
            {
                // The icon mesh is rebuilt from its shape and texture each time this runs, and may
                // come back null when any step fails.
                SpellIconMeshRM spellIconMesh = LoadSpellIconMesh(effectIn.SpellId);

                if (spellIconMesh is not null)
                {
                    // The icon sits half a block above the top of the caster's collision box at
                    // half scale and turns to face the camera rather than spinning.
                    RenderEffectMesh(castingEntityIn, effectIn, spellIconMesh.MeshRef, spellIconMesh.TextureId,
                                     castingEntityIn.CollisionBox.Y2 + 0.5, 0.5f, true);

                    // The per-frame icon mesh is freed right after its draw, so none stays on the
                    // GPU between frames.
                    spellIconMesh.MeshRef.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a camera-relative model matrix for one mesh and draws it with the standard
        /// shader, blending on and depth writes off.
        /// </summary>
        private void RenderEffectMesh(
            Entity castingEntityIn,
            SpellCastingEffectRM effectIn,
            MeshRef meshRefIn,
            int textureIdIn,
            double heightOffsetIn,
            float scaleIn,
            bool verticalIn
        )
        {
            // Positions are taken relative to the camera, which pairs with the origin-based view
            // matrix set below.
            Vec3d camPos = capi.World.Player.Entity.CameraPos;

            double x = castingEntityIn.Pos.X - camPos.X;
            double y = castingEntityIn.Pos.Y - camPos.Y + heightOffsetIn;
            double z = castingEntityIn.Pos.Z - camPos.Z;

            // Identity resets the shared matrix, clearing whatever the previous draw left in it.
            modelMatrix.Identity()
                       .Translate(x, y, z);

            if (verticalIn)
            {
                // Using the player's camera yaw turns the icon about the vertical axis so it faces
                // the viewer.
                modelMatrix.RotateY(capi.World.Player.CameraYaw);
            }
            else
            {
                // Rings spin by their stored angle, converted from degrees to radians.
                modelMatrix.RotateY(effectIn.RotationDegrees * GameMath.DEG2RAD);
            }

            // The trailing translate moves a one-block shape's centre onto the pivot, and since it
            // comes after Scale its offset is scaled too. Example: at scale 2 a vertex at (0.5, y,
            // 0.5) goes to (0, y, 0) and stays on the entity.
            modelMatrix.Scale(scaleIn, scaleIn, scaleIn)
                       .Translate(-0.5f, 0f, -0.5f);

            // The shader is prepared with lighting for the block the caster stands in.
            IStandardShaderProgram prog = capi.Render.PreparedStandardShader(
                castingEntityIn.Pos.XYZInt.X,
                castingEntityIn.Pos.XYZInt.Y,
                castingEntityIn.Pos.XYZInt.Z
            );

            prog.ModelMatrix = modelMatrix.Values;
            // CameraMatrixOriginf is the view matrix with the camera at the origin, matching the
            // camera-relative translation above.
            prog.ViewMatrix = capi.Render.CameraMatrixOriginf;
            prog.ProjectionMatrix = capi.Render.CurrentProjectionMatrix;
            prog.Tex2D = textureIdIn;
            // Discards only pixels whose alpha is almost zero, so soft edges of the ring still
            // blend.
            prog.AlphaTest = 0.001f;

            prog.NormalShaded = 0;
            // No normal shading and maximum extra glow make the ring look self-lit whatever its
            // facing.
            prog.ExtraGlow = 255;

            capi.Render.GlToggleBlend(true, EnumBlendMode.Standard);
            // With depth writes off, overlapping translucent layers of the ring do not hide one
            // another.
            capi.Render.GLDepthMask(false);
            capi.Render.RenderMesh(meshRefIn);
            // Depth writes and blending are set back so that later renderers get the usual state.
            capi.Render.GLDepthMask(true);
            capi.Render.GlToggleBlend(false);

            // Stop must follow RenderMesh so the shader is unbound before other renderers use
            // their own.
            prog.Stop();
        }

        /// <summary>
        /// Builds a fresh icon mesh from the shared spell icon shape with its "icon" texture set to
        /// the spell's item texture. Returns null when the shape, the texture or the tesselation
        /// fails; the caller owns the uploaded mesh and must dispose it.
        /// </summary>
        private SpellIconMeshRM LoadSpellIconMesh(string spellIdIn)
        {
            AssetLocation shapeLocation = new AssetLocation("dravolor", "shapes/spellicon.json");
            IAsset shapeAsset = capi.Assets.TryGet(shapeLocation, true);

            if (shapeAsset is null)
            {
                return null;
            }

            Shape shape = shapeAsset.ToObject<Shape>();

            if (shape is null)
            {
                return null;
            }

            // The texture path is made by appending the spell id to items/spells/, so the id must
            // match a texture file name.
            Dictionary<string, AssetLocation> itemTextures = new()
            {
                ["icon"] = new AssetLocation("dravolor", "items/spells/" + spellIdIn)
            };

            ContainedTextureSource texSource = new(
                capi,
                capi.EntityTextureAtlas,
                itemTextures,
                NAME
            );

            TextureAtlasPosition texIcon = texSource["icon"];

            // Without an atlas position there is no texture id to draw with, so no mesh is built.
            if (texIcon is null)
            {
                return null;
            }

            capi.Tesselator.TesselateShape(
                NAME,
                shape,
                out MeshData mesh,
                texSource
            );

            if (mesh is null || mesh.VerticesCount == 0)
            {
                return null;
            }

            // The atlas texture id is stored with the mesh because RenderEffectMesh binds it as
            // Tex2D.
            return new SpellIconMeshRM
            {
                MeshRef = capi.Render.UploadMesh(mesh),
                TextureId = texIcon.atlasTextureId
            };
        }

        /// <summary>
        /// Clears live effects and frees every uploaded ring mesh; the tables are empty afterward,
        /// so rings draw again only after meshes are rebuilt.
        /// </summary>
        public void Dispose()
        {
            activeEffects.Clear();

            foreach (ChannelingRingMeshRM channelingMesh in channelingRingMeshes.Values)
            {
                channelingMesh.MeshRef?.Dispose();
            }

            channelingRingMeshes.Clear();
        }

        /// <summary>
        /// Wraps the uploaded multi-texture ring mesh that RenderEffect walks through.
        /// </summary>
        private class ChannelingRingMeshRM
        {
            public MultiTextureMeshRef MeshRef { get; set; }
        }

        /// <summary>
        /// Pairs a single-texture icon mesh with the atlas texture id needed to draw it.
        /// </summary>
        private class SpellIconMeshRM
        {
            public MeshRef MeshRef { get; set; }
            public int TextureId { get; set; }
        }
    }
}
