/*
 * Checks a numeric pager control that lays out the numbers from StartNumber to EndNumber as child
 * controls. The selected number is shown as bold literal text and the others as LinkButtons, or as
 * HyperLinks built from UrlFormatString when HyperLink behavior is set. Links exposes the
 * protected CreateChildControls so tests can build the children without a page life cycle. Render
 * flattens the children into a string that shows each control's kind.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RalreVan.WebControls;
using Xunit;

namespace Tests
{
    public class NumericLinksTests
    {
        /// <summary>
        /// CreateChildControls is protected, so Build calls it and returns the same control for
        /// chaining.
        /// </summary>
        class Links : NumericLinks
        {
            public Links Build() { CreateChildControls(); return this; }
        }

        /// <summary>
        /// Literals keep their text, which covers the bold numbers and the spacers. LinkButtons
        /// show as [n], and anything else is cast to HyperLink and shown as &lt;url&gt;. So "[1]
        /// &lt;strong&gt;2&lt;/strong&gt;" reads as a button, a spacer and a bold 2.
        /// </summary>
        static string Render(Control control)
        {
            return string.Concat(control.Controls.Cast<Control>().Select(c =>
                c is Literal ? ((Literal)c).Text : c is LinkButton ? "[" + ((LinkButton)c).Text + "]" : "<" + ((HyperLink)c).NavigateUrl + ">"));
        }

        [Fact]
        public void CountsUpWithTheSelectedNumberBoldAndTheOthersAsButtons()
        {
            Links links = new Links { StartNumber = 1, EndNumber = 4, SelectedNumber = 2 };
            // The expected string shows a single space as the spacer when none is set.
            Assert.Equal("[1] <strong>2</strong> [3] [4]", Render(links.Build()));
        }

        [Fact]
        public void CountsDownWhenStartIsAboveEnd()
        {
            Links links = new Links { StartNumber = 3, EndNumber = 1, Spacer = "|" };
            // No SelectedNumber is set, and the output shows 3, the start number, in bold,
            // followed by 2 and 1 as buttons.
            Assert.Equal("<strong>3</strong>|[2]|[1]", Render(links.Build()));
        }

        [Fact]
        public void ClickingANumberRaisesCommandWithItAndSelectsIt()
        {
            Links links = new Links { StartNumber = 1, EndNumber = 3 };
            links.Build();
            string argument = null;
            int selectedDuringEvent = 0;
            links.Command += (sender, e) => { argument = (string)e.CommandArgument; selectedDuringEvent = links.SelectedNumber; };
            LinkButton three = links.Controls.OfType<LinkButton>().Single(b => b.Text == "3");
            // OnCommand is protected, so calling it by reflection imitates a postback click on the
            // "3" button without a page.
            typeof(LinkButton).GetMethod("OnCommand", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(three, new object[] { new CommandEventArgs(three.CommandName, three.CommandArgument) });
            Assert.Equal("3", argument);
            // The handler sees SelectedNumber still at 1, while the render afterwards shows 3 in
            // bold, so the selection changes after Command has run.
            Assert.Equal(1, selectedDuringEvent);
            Assert.Equal("[1] [2] <strong>3</strong>", Render(links));
        }

        [Fact]
        public void HyperLinksAreBuiltFromTheUrlFormatString()
        {
            // a page and its request put System.Web's configuration in place of the test's, so another domain
            AppDomain domain = AppDomain.CreateDomain("hyperlinks", null, AppDomain.CurrentDomain.SetupInformation);
            // DoCallBack is given a static method, and the rendered string comes back through the
            // new domain's data slot.
            domain.DoCallBack(RenderHyperLinks);
            Assert.Equal("<strong>1</strong> </list.aspx?page=2>", domain.GetData("links"));
            AppDomain.Unload(domain);
        }

        static void RenderHyperLinks()
        {
            Page page = new Page();
            // Page has no public way to set its request, so the private _request field is filled
            // with a request for list.aspx. This gives the control a page with a request.
            typeof(Page).GetField("_request", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, new HttpRequest("list.aspx", "http://127.0.0.1/list.aspx", ""));
            Links links = new Links { StartNumber = 1, EndNumber = 2, Behavior = NumericLinkBehavior.HyperLink, Page = page };
            // {0} takes each number, so 2 becomes /list.aspx?page=2, while the selected 1 stays
            // bold text.
            links.UrlFormatString = "/list.aspx?page={0}";
            AppDomain.CurrentDomain.SetData("links", Render(links.Build()));
        }
    }
}
