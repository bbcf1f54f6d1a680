<%@ Page Language="C#" Inherits="RalreLor.ContactBook.ProfilePage" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿 - 个人资料</title></head>
<body>
<form runat="server">
<h2>个人资料</h2>
<p><a href="default.aspx">返回通讯簿</a></p>
<p>登录名: <asp:Label ID="lblUsername" runat="server" /></p>
<p>姓名: <asp:TextBox ID="tbName" runat="server" /></p>
<p>电子邮箱: <asp:TextBox ID="tbEmail" runat="server" /></p>
<p>当前密码: <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></p>
<p>新密码: <asp:TextBox ID="tbNewPassword" runat="server" TextMode="Password" /></p>
<p>确认新密码: <asp:TextBox ID="tbPasswordAgain" runat="server" TextMode="Password" /></p>
<p><asp:Button ID="btnUpdate" runat="server" Text="更新" /></p>
<p><asp:Label ID="lblMessage" runat="server" /></p>
</form>
</body>
</html>
