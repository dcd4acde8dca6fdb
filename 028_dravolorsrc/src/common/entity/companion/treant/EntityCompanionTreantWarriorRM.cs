/*
 * Ties the Treant form to the Warrior calling; Initialize and OnGameTick only forward to
 * EntityCompanionRM.
 */
using dravolor.src.system.enums.companions;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.entity.companion.treant;

public class EntityCompanionTreantWarriorRM : EntityCompanionRM {
  /// <summary>
  /// Hides the base NAME, so the value read depends on the type named at the call.
  /// </summary>
  public new static string NAME { get; } = "EntityCompanionTreantWarriorRM";

  public override ECompanionFormRM CompanionForm { get { return ECompanionFormRM.Treant; } }

  public override ECompanionCallingRM CompanionCalling { get { return ECompanionCallingRM.Warrior; } }

  public EntityCompanionTreantWarriorRM() { }

  public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d) {
    base.Initialize(properties, api, InChunkIndex3d);
  }

  public override void OnGameTick(float dt) {
    base.OnGameTick(dt);
  }
}
