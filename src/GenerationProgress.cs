/*
 * Lists terrain generation stages as ascending values, None (0) through Finished (4).
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public enum GenerationProgress {
    None,
    CreatedTerrain,
    OptimizedTerrain,
    GeneratedHeightMap,
    Finished
}
