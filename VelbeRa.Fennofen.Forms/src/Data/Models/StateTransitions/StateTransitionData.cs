/*
 * Immutable record of a requested state transition, holding whether it is executing, the requested
 * status label and an optional status id, all set once by the constructor.
 */
namespace VelbeRa.Fennofen.Forms.Data.Models.StateTransitions
{
    public class StateTransitionData
    {
        public bool IsExecuting { get; }
        public string RequestedItemStatusScreenLabel { get; }
        public int? RequestedItemStatusId { get; }

        public StateTransitionData(bool isExecuting, string itemStatusScreenLabel, int? requestedItemStatusId)
        {
            IsExecuting = isExecuting;
            RequestedItemStatusScreenLabel = itemStatusScreenLabel;
            RequestedItemStatusId = requestedItemStatusId;
        }
    }
}
