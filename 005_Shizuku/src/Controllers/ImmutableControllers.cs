namespace Shizuku.Controllers
{
    // The controllers as BuildingController and HeatSourceSystemController expose them; no member is
    // read through these.
    public interface ImmutableAHUController { }
    public interface ImmutableFCUController { }
    public interface ImmutableBlindController { }
    public interface ImmutableHeatSourceSystemController { }
    public interface ImmutableOccupantsController { }
    public interface ImmutableModularChillerController { }
    public interface ImmutableAbsorptionChillerController { }
    public interface ImmutableWaterHeatStorageSystemController { }
    public interface ImmutablePumpSystemController { }
}
