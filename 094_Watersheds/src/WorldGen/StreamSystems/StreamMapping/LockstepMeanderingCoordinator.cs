/*
 * Advances a main stream map and its tributary maps through meandering together, one iteration at
 * a time, and then attaches each tributary to the main stream. The main map alone decides whether
 * anything runs and which configured iteration count applies.
 */
using System.Collections.Generic;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping {
    public class LockstepMeanderingCoordinator<TCoordinate> where TCoordinate : IChunkCoordinate {
        private MainStreamMap<TCoordinate> mainStreamMap;
        private List<TributaryStreamMap<TCoordinate>> tributaryStreamMaps;

        public LockstepMeanderingCoordinator(MainStreamMap<TCoordinate> mainStreamMap,
            List<TributaryStreamMap<TCoordinate>> tributaryStreamMaps) {
            this.mainStreamMap = mainStreamMap;
            this.tributaryStreamMaps = tributaryStreamMaps;
        }

        public void RunLockstepMeandering() {
            if (!mainStreamMap.MeanderingEnabled) {
                return;
            }

            int iterations = mainStreamMap.BraidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_MEANDERING_ITERATIONS
                : WatershedsConfigAccess.MEANDERING_ITERATIONS;

            // In every round the main stream moves first, then each tributary in list order, so
            // all maps share the same iteration count.
            for (int i = 0; i < iterations; i++) {
                mainStreamMap.ApplySingleMeanderIteration();
                foreach (var tributary in tributaryStreamMaps) {
                    tributary.ApplySingleMeanderIteration();
                }
            }

            // Runs only after the last iteration, so connections are made against the final main
            // stream; it is skipped entirely when meandering is disabled.
            FinalizeTributaryConnections();
        }

        private void FinalizeTributaryConnections() {
            foreach (var tributary in tributaryStreamMaps) {
                tributary.FinalizeConnectionToMainStream(mainStreamMap);
            }
        }
    }
}
