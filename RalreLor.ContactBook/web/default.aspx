<%@ Page Language="C#" Inherits="RalreLor.ContactBook.DefaultPage" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿</title></head>
<body>
<form runat="server">
<h2>我的通讯簿</h2>
<p><asp:Label ID="lblUser" runat="server" /> <asp:HyperLink ID="lnkLogin" runat="server" NavigateUrl="login.aspx" Text="登录" /></p>
<p><span id="linkMainMenu" runat="server"><a href="profile.aspx">个人资料</a> |
<asp:LinkButton ID="btnContactBook" runat="server" /> |
<asp:LinkButton ID="btnExit" runat="server" Text="退出" /></span>
<span id="linkUserAdmin" runat="server" visible="false">| <a href="UserAdminPage.aspx">用户管理</a> | <a href="options.aspx">系统选项</a></span>
<span id="linkImportToPublic" runat="server" visible="false">| <asp:LinkButton ID="btnImport" runat="server" Text="导入我的通讯簿" ToolTip="把我的通讯簿导入公共通讯簿" /></span></p>
<asp:Panel ID="authorPanel" runat="server">
<p><a href="AddItem.aspx">添加条目</a> | <asp:LinkButton ID="btnExport" runat="server" Text="导出到 Excel" /> |
<asp:LinkButton ID="btnDeleteAll" runat="server" Text="删除所有条目" /></p>
</asp:Panel>
<p>分组: <asp:DropDownList ID="ddlGroup" runat="server" AutoPostBack="true" />
搜索: <asp:DropDownList ID="ddlFields" runat="server">
<asp:ListItem Value="[Name]">姓名</asp:ListItem><asp:ListItem Value="Nickname">呢称</asp:ListItem>
<asp:ListItem Value="[Group]">分组</asp:ListItem><asp:ListItem Value="Job">职业</asp:ListItem>
<asp:ListItem Value="Address">联系地址</asp:ListItem><asp:ListItem Value="Email">电子邮箱</asp:ListItem>
<asp:ListItem Value="Birthday">生日</asp:ListItem><asp:ListItem Value="Phone">电话</asp:ListItem>
</asp:DropDownList>
<asp:TextBox ID="tbSearchText" runat="server" /> <asp:Button ID="btnSearch" runat="server" Text="搜索" />
<asp:Button ID="btnShowAll" runat="server" Text="显示所有" />
<asp:Label ID="lblSearchMessage" runat="server" /></p>
<p><asp:LinkButton ID="btnIndexAll" runat="server" Text="所有" />
<asp:LinkButton ID="btnIndexA" runat="server" Text="A" />
<asp:LinkButton ID="btnIndexB" runat="server" Text="B" />
<asp:LinkButton ID="btnIndexC" runat="server" Text="C" />
<asp:LinkButton ID="btnIndexD" runat="server" Text="D" />
<asp:LinkButton ID="btnIndexE" runat="server" Text="E" />
<asp:LinkButton ID="btnIndexF" runat="server" Text="F" />
<asp:LinkButton ID="btnIndexG" runat="server" Text="G" />
<asp:LinkButton ID="btnIndexH" runat="server" Text="H" />
<asp:LinkButton ID="btnIndexI" runat="server" Text="I" />
<asp:LinkButton ID="btnIndexJ" runat="server" Text="J" />
<asp:LinkButton ID="btnIndexK" runat="server" Text="K" />
<asp:LinkButton ID="btnIndexL" runat="server" Text="L" />
<asp:LinkButton ID="btnIndexM" runat="server" Text="M" />
<asp:LinkButton ID="btnIndexN" runat="server" Text="N" />
<asp:LinkButton ID="btnIndexO" runat="server" Text="O" />
<asp:LinkButton ID="btnIndexP" runat="server" Text="P" />
<asp:LinkButton ID="btnIndexQ" runat="server" Text="Q" />
<asp:LinkButton ID="btnIndexR" runat="server" Text="R" />
<asp:LinkButton ID="btnIndexS" runat="server" Text="S" />
<asp:LinkButton ID="btnIndexT" runat="server" Text="T" />
<asp:LinkButton ID="btnIndexU" runat="server" Text="U" />
<asp:LinkButton ID="btnIndexV" runat="server" Text="V" />
<asp:LinkButton ID="btnIndexW" runat="server" Text="W" />
<asp:LinkButton ID="btnIndexX" runat="server" Text="X" />
<asp:LinkButton ID="btnIndexY" runat="server" Text="Y" />
<asp:LinkButton ID="btnIndexZ" runat="server" Text="Z" />
<asp:LinkButton ID="btnIndex0" runat="server" Text="其他" /></p>
<asp:DataGrid ID="dgContactBook" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" CellPadding="3">
<PagerStyle Mode="NumericPages" />
<Columns>
<asp:HyperLinkColumn HeaderText="姓名" DataTextField="Name" DataNavigateUrlField="ID" DataNavigateUrlFormatString="detail.aspx?id={0}" />
<asp:BoundColumn HeaderText="分组" DataField="Group" />
<asp:BoundColumn HeaderText="移动电话" DataField="MobilePhone" />
<asp:BoundColumn HeaderText="办公电话" DataField="OfficePhone" />
<asp:HyperLinkColumn HeaderText="电子邮箱" DataTextField="Email" DataNavigateUrlField="Email" DataNavigateUrlFormatString="email.aspx?mail={0}" />
<asp:TemplateColumn HeaderText="操作"><ItemTemplate>
<asp:LinkButton runat="server" Text="编辑" OnCommand="btnUpdateItem_Click" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ID") %>' />
<asp:LinkButton runat="server" Text="删除" OnCommand="btnDeleteItem_Click" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ID") %>' />
</ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<p><asp:Label ID="lblMessage" runat="server" /></p>
</form>
</body>
</html>
