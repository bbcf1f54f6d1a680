<%@ Page Language="C#" Inherits="RalreLor.ContactBook.UserAdminPage" %>
<%@ Register TagPrefix="rv" Namespace="RalreVan.WebControls" Assembly="RalreVan.WebControls" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿 - 用户管理</title></head>
<body>
<form runat="server">
<h2>用户管理</h2>
<p><a href="default.aspx">返回通讯簿</a> | <a href="options.aspx">系统选项</a></p>
<p><asp:Label ID="lblHeadMessage" runat="server" /></p>
<asp:DataGrid ID="dgUsers" runat="server" AutoGenerateColumns="false" PageSize="10" CellPadding="3">
<Columns>
<asp:BoundColumn HeaderText="登录名" DataField="Username" />
<asp:TemplateColumn HeaderText="姓名"><ItemTemplate><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem, "Name").ToString()) %></ItemTemplate></asp:TemplateColumn>
<asp:BoundColumn HeaderText="电子邮箱" DataField="Email" />
<asp:BoundColumn HeaderText="已开通" DataField="Enabled" />
<asp:BoundColumn HeaderText="注册日期" DataField="RegisterDate" />
<asp:TemplateColumn HeaderText="操作"><ItemTemplate>
<asp:LinkButton runat="server" Text="开通/禁用" OnCommand="btnToggleStatus_Click" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ID") %>' />
<asp:LinkButton runat="server" Text="删除" OnCommand="btnDeleteItem_Click" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ID") %>' />
</ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<p>页: <rv:NumericLinks ID="skPagerLinks" runat="server" /></p>
<h3>添加用户</h3>
<p>姓名: <asp:TextBox ID="tbName" runat="server" /></p>
<p>电子邮箱: <asp:TextBox ID="tbEmail" runat="server" /></p>
<p>登录名: <asp:TextBox ID="tbUsername" runat="server" /></p>
<p>密码: <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></p>
<p>确认密码: <asp:TextBox ID="tbPasswordAgain" runat="server" TextMode="Password" /></p>
<p><asp:CheckBox ID="cbEnabled" runat="server" Text="开通" Checked="true" /></p>
<p><asp:Button ID="btnAddUser" runat="server" Text="添加用户" /></p>
<p><asp:Label ID="lblMessage" runat="server" /></p>
</form>
</body>
</html>
