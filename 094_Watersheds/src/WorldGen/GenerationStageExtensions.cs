/*
 * Splits the generation stages into two bands: large scale covers values 3 to 8 and small scale
 * covers 9 to 14. Each large stage maps to the small stage six values higher, and each small stage
 * maps back down by six.
 */
using System;

namespace Watersheds.WorldGen
{
    public static class GenerationStageExtensions
    {
        private const int FIRST_LARGE_SCALE_STAGE = 3;
        private const int FIRST_SMALL_SCALE_STAGE = 9;
        private const int STAGE_OFFSET_LARGE_TO_SMALL = FIRST_SMALL_SCALE_STAGE - FIRST_LARGE_SCALE_STAGE;

        /// <summary>
        /// Both bounds are inclusive, so the band holds six stages.
        /// </summary>
        public static bool IsLargeScaleStage(this GenerationStage stage)
        {
            return (int)stage >= FIRST_LARGE_SCALE_STAGE &&
                   (int)stage <= 8;
        }

        public static bool IsSmallScaleStage(this GenerationStage stage)
        {
            return (int)stage >= FIRST_SMALL_SCALE_STAGE &&
                   (int)stage <= 14;
        }

        /// <summary>
        /// Any value outside 3 to 14, other than NotStarted, throws.
        /// </summary>
        public static ChunkScale GetScale(this GenerationStage stage)
        {
            // NotStarted is treated as small scale instead of throwing.
            if (stage == GenerationStage.NotStarted)
            {
                return ChunkScale.Small;
            }

            if (stage.IsLargeScaleStage()) return ChunkScale.Large;
            if (stage.IsSmallScaleStage()) return ChunkScale.Small;

            throw new ArgumentException($"Unknown stage scale: {stage}");
        }

        /// <summary>
        /// Adds the offset of 6; for example stage 5 becomes 11, and 8 becomes 14.
        /// </summary>
        public static GenerationStage GetSmallScaleEquivalent(this GenerationStage largeStage)
        {
            if (!largeStage.IsLargeScaleStage())
                throw new ArgumentException("Stage is not a large scale stage");
            return (GenerationStage)((int)largeStage + STAGE_OFFSET_LARGE_TO_SMALL);
        }

        /// <summary>
        /// Subtracts the offset of 6; for example stage 12 becomes 6.
        /// </summary>
        public static GenerationStage GetLargeScaleEquivalent(this GenerationStage smallStage)
        {
            if (!smallStage.IsSmallScaleStage())
                throw new ArgumentException("Stage is not a small scale stage");
            return (GenerationStage)((int)smallStage - STAGE_OFFSET_LARGE_TO_SMALL);
        }
    }
}
