/*
 * Lists Mille Bornes actions, including the out-of-turn safety reply and passing on it, and every
 * card kind from distances to safeties.
 */
namespace Alsatix.Contracts;

public enum MilleBornesActionKind
{
    Ready,
    Decline,
    Draw,
    Play,
    Discard,
    CoupFourre,
    PassReaction,
    Resign
}

public enum MilleBornesCardKind
{
    Distance25,
    Distance50,
    Distance75,
    Distance100,
    Distance200,
    Stop,
    SpeedLimit,
    OutOfFuel,
    FlatTire,
    Accident,
    Roll,
    EndOfLimit,
    Fuel,
    SpareTire,
    Repairs,
    RightOfWay,
    ExtraTank,
    PunctureProof,
    DrivingAce,
    CounterFlow,
    EndOfCounterFlow
}
