namespace VelbeRa.Fennofen.Forms.Data.Models.Scripting
{
    /// <summary>A scripting model identified by its id.</summary>
    public interface IModel
    {
        int Id { get; }
    }
}
