/*
 * Nine byte-sized enum values, Slot0 through Slot8.
 */
namespace Collage
{
    public enum SlotKind : byte
    {
        Slot0,
        Slot1,
        Slot2,
        Slot3,
        Slot4,
        Slot5,
        Slot6,
        Slot7,
        Slot8
    }
}
