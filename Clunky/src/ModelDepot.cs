/*
 * A ContentDepot specialised for Model, with static wrappers around one shared depot instance.
 * Loading parses an XML file into a temporary Model and copies its fields into the instance the
 * depot already handed out. Unloading releases the child models and animations that instance
 * holds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
  public class ModelDepot : ContentDepot
  {
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Static Stuff

    public static ModelDepot theDepot = new ModelDepot();

    public static void Init()
    {
      theDepot.RefreshFileLocations();
    }

    public static Model AcquireModel(string fileLocation)
    {
      return theDepot.Acquire(fileLocation) as Model;
    }

    public static void Release(ref Model model)
    {
      // The Model is passed through a Content local for the base Release, and then the caller's
      // reference is set to null.
      Content temp = model;
      theDepot.Release(ref temp);
      model = null;
    }

    public static void SetModelRef(ref Model aRef, Model value)
    {
      theDepot.SetRef(ref aRef, value);
    }

    public static void SaveModel(Model model)
    {
      theDepot.Save(model);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Methods

    public ModelDepot()
      : base("Model", "emod")
    {
    }

    protected override Content CreateEmpty(string fileLocation)
    {
      Model model = new Model();
      model.fileLocation = fileLocation;
      return model;
    }

    protected override bool Load(Content content)
    {
      XmlFiley file = BeginLoadXml(content.fileLocation);
      if(file != null) {
        Model fileModel = ModelSaveLoad.Load(file);

        // Copying into the existing content, rather than returning fileModel, means holders of
        // this Model see the loaded data; false means the file could not be opened or parsed.
        if(fileModel != null) {
          Model model = (Model)content;

          model.autoHideIfObscuringPlayer = fileModel.autoHideIfObscuringPlayer;
          model.localTileBounds = fileModel.localTileBounds;
          model.localViewBounds = fileModel.localViewBounds;
          model.myBabies = fileModel.myBabies;
          model.myPiece = fileModel.myPiece;
          model.needsRecompute = fileModel.needsRecompute;

          return true;
        }
      }
      return false;
    }

    protected override void Unload(Content content)
    {
      Model model = content as Model;

      if(model.myBabies != null) {
        foreach(Model.BabyPlacement baby in model.myBabies) {
          // Inline babies have no file location and are not held by the depot.
          if(baby.info.mySelf != null && baby.info.mySelf.fileLocation != null) {
            Release(ref baby.info.mySelf);
          }
        }
        // After the list is cleared, a repeated Unload finds no babies to release again.
        model.myBabies.Clear();
      }

      if(model.myPiece.defaultWiggle != null) {
        AnimDepot.ReleaseAnim(ref model.myPiece.defaultWiggle);
      }
      if(model.myPiece.shadowAnim != null) {
        AnimDepot.ReleaseAnim(ref model.myPiece.shadowAnim);
      }
    }
  }
}
