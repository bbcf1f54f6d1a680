/*
 * Renders a run of numbers from StartNumber to EndNumber, counting up or down, with the selected
 * number shown in bold and every other number shown as either a postback LinkButton or a
 * HyperLink. All settings are kept in ViewState, so they survive postbacks. When a LinkButton is
 * clicked, its command is passed to Command subscribers first. The clicked number then becomes
 * SelectedNumber, which rebuilds the child controls so the bold number moves.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RalreVan.WebControls
{
    public class NumericLinks : Control, INamingContainer
    {

        # region Events


        public event CommandEventHandler Command = null;

        # endregion


        # region Model Properties

        private void SetViewState(string name, object value)
        {

            // The "NumericLinks:" prefix keeps these keys apart from other entries in the same
            // ViewState.
            string ViewStateKey = "NumericLinks:" + name;

            ViewState[ViewStateKey] = value;

        }

        private object GetViewState(string name, object defaultValue)
        {

            string ViewStateKey = "NumericLinks:" + name;

            // A stored null counts as missing, so setting a property to null brings back its
            // default.
            if (ViewState[ViewStateKey] == null)

                return defaultValue;

            else

                return ViewState[ViewStateKey];

        }

        public int SelectedNumber
        {
            // The default follows StartNumber, so with nothing selected the first number is bold
            // and has no link.
            get { return (int)GetViewState("SelectedNumber", StartNumber); }

            set
            {
                SetViewState("SelectedNumber", value);

                // Rebuilding at once shows the new selection on the current request rather than on
                // the next one.
                CreateChildControls();
            }
        }

        public int StartNumber
        {
            get { return (int)GetViewState("StartNumber", 1); }

            set { SetViewState("StartNumber", value); }
        }

        public int EndNumber
        {
            get { return (int)GetViewState("EndNumber", 1); }

            set { SetViewState("EndNumber", value); }
        }

        public string UrlFormatString
        {
            get
            {
                // With no stored format, links point back to the current page, so number 3 gives
                // FilePath?num=3.
                return GetViewState("UrlFormatString", Page.Request.FilePath +

                    "?num={0}").ToString();
            }
            set { SetViewState("UrlFormatString", value); }
        }

        public NumericLinkBehavior Behavior
        {
            get { return (NumericLinkBehavior)GetViewState("Behavior", NumericLinkBehavior.LinkButton); }
            set { SetViewState("Behavior", value); }
        }

        public string Spacer
        {
            get { return GetViewState("Spacer", " ").ToString(); }
            set { SetViewState("Spacer", value); }
        }

        # endregion

        protected override void CreateChildControls()
        {

            // Clearing first keeps a second build, such as one from the SelectedNumber setter,
            // from adding the links twice.
            Controls.Clear();

            // When StartNumber equals EndNumber, increment is -1, but the loop still emits that
            // single number once.
            int i = StartNumber;

            //Determine if we are counting up or down...
            int increment = (StartNumber < EndNumber) ? 1 : -1;

            //Loop through numbers between the start and end controlling the output to our control...
            while (true)
            {

                // A SelectedNumber outside the range leaves no number in bold.
                if (i == SelectedNumber)
                {
                    //Create the Literal for currently selected number...
                    Literal lit = new Literal();
                    lit.Text = "<strong>" + i + "</strong>";
                    Controls.Add(lit);
                }
                else if (Behavior == NumericLinkBehavior.LinkButton)
                {
                    //Create the button for a click at this number...
                    LinkButton lbtn = new LinkButton();
                    lbtn.Text = i.ToString();

                    lbtn.CommandName = "NumericButton_" + i;
                    lbtn.CommandArgument = i.ToString();
                    lbtn.Command += new CommandEventHandler(NumericLink_Command);

                    Controls.Add(lbtn);
                }
                else if (Behavior == NumericLinkBehavior.HyperLink)
                {
                    //Create the HyperLink for a link to this number...
                    HyperLink hlink = new HyperLink();
                    hlink.Text = i.ToString();
                    // The number fills the {0} placeholder of UrlFormatString.
                    hlink.NavigateUrl = string.Format(UrlFormatString, i);
                    Controls.Add(hlink);
                }

                //Add the space after this number (unless at the end)...
                if (i != EndNumber)
                {    //Don't add spacer after control
                    Literal spc = new Literal();
                    spc.Text = Spacer;
                    Controls.Add(spc);
                }

                i += increment;

                // For Start 5 and End 3, the loop emits 5, 4 and 3 with spacers between them, then
                // stops once i reaches 2.
                if (increment > 0 && i > EndNumber)
                {
                    break;  //Exit the loop now [Counting up...end at EndNumber]
                }
                else if (increment < 0 && i < EndNumber)
                {
                    break;  //Exit the loop now [Counting down...end at EndNumber]
                }
            }

        }

        # region Events

        private void NumericLink_Command(object sender, CommandEventArgs e)
        {
            OnCommand(e);
            // Subscribers run before the selection changes, so during Command they still see the
            // old SelectedNumber.
            SelectedNumber = int.Parse(e.CommandArgument.ToString());
        }

        protected virtual void OnCommand(CommandEventArgs e)
        {
            if (Command != null)
            {
                Command(this, e);
            }
        }

        # endregion

    }

    # region Enums

    public enum NumericLinkBehavior
    {
        HyperLink = 0,
        LinkButton = 1
    }

    # endregion
}
