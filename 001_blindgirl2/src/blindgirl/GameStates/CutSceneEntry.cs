/*
 * Loads the named cut-scene document from the shared property cache into a drawable scene, whose
 * sustain time ends 1.3 seconds before its duration.
 */
using LorvoTec.Reuse;
using LorvoTec;

namespace blindgirl.GameStates {
  class CutSceneEntry {
    public EntityDraw2DScene Scene;
    public float TimeSustain;

    public CutSceneEntry(string Name, float Time) {
      PropertyDoc cutScene = LorvoTec.PropertyDocCache.GetInstance().PropertyDoc(Name);
      Scene = new EntityDraw2DScene();
      Scene.LoadFromDoc(cutScene.GetRoot());
      TimeSustain = Time;
      TimeSustain = Scene.Duration - 1.3f;
    }
  }
}
