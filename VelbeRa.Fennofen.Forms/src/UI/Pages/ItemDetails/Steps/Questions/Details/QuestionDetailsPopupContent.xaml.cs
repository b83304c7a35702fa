using VelbeRa.Controls.Layouts;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details
{
    /// <summary>
    /// A xaml that represents the details popup for a dialog question with other users answers
    /// </summary>
    public partial class QuestionDetailsPopupContent : ContentView
    {
        #region Constructors
        /// <summary>
        /// Initializes the qestion details popup view.
        /// </summary>
        public QuestionDetailsPopupContent()
        {
            // Loads the XAML and assigns AnswerStack, which Destroy reads.
            InitializeComponent();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Destroys the current instance and its childs
        /// </summary>
        public void Destroy()
        {
            //Goes through all the view elements in the rows
            foreach (var row in AnswerStack.Children)
            {
                // Rows that are not a StackLayout are skipped.
                if (row is StackLayout rowLayout)
                {
                    foreach(var cell in rowLayout.Children)
                    {
                        // Only attachment fields directly inside a row are destroyed; deeper
                        // fields and anything in ListContainer are not reached.
                        if(cell is AttachmentsField attachmentField)
                        {
                            attachmentField.Destroy();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
