/*
 * Ties the RockGolem form to the Warden calling; Initialize and OnGameTick only forward to
 * EntityCompanionRM.
 */
using dravolor.src.system.enums.companions;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.entity.companion.rockgolem;

public class EntityCompanionRockGolemWardenRM : EntityCompanionRM {
  /// <summary>
  /// Hides the base NAME, so the value read depends on the type named at the call.
  /// </summary>
  public new static string NAME { get; } = "EntityCompanionRockGolemWardenRM";

  public override ECompanionFormRM CompanionForm { get { return ECompanionFormRM.RockGolem; } }

  public override ECompanionCallingRM CompanionCalling { get { return ECompanionCallingRM.Warden; } }

  public EntityCompanionRockGolemWardenRM() { }

  public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d) {
    base.Initialize(properties, api, InChunkIndex3d);
  }

  public override void OnGameTick(float dt) {
    base.OnGameTick(dt);
  }
}
