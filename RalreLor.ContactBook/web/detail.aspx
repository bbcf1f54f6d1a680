<%@ Page Language="C#" Inherits="RalreLor.ContactBook.DetailPage" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿 - 详细信息</title></head>
<body>
<form runat="server">
<h2>详细信息</h2>
<p><a href="default.aspx">返回通讯簿</a> <span id="linkEditing" runat="server">| <asp:LinkButton ID="btnModify" runat="server" Text="修改" /></span></p>
<p><asp:Label ID="lblMessage" runat="server" /></p>
<asp:Panel ID="pnlDetail" runat="server">
<table>
<tr><td>姓名</td><td><%# BookItem["Name"] %></td></tr>
<tr><td>分组</td><td><%# BookItem["Group"] %></td></tr>
<tr><td>呢称</td><td><%# BookItem["Nickname"] %></td></tr>
<tr><td>性别</td><td><%# (bool)BookItem["Male"] ? "男" : "女" %></td></tr>
<tr><td>生日</td><td><%# ((DateTime)BookItem["Birthday"]).Year == 1900 ? "" : ((DateTime)BookItem["Birthday"]).ToShortDateString() + ((bool)BookItem["IsLunarDate"] ? " (农历)" : "") %></td></tr>
<tr><td>职业</td><td><%# BookItem["Job"] %></td></tr>
<tr><td>办公电话</td><td><%# BookItem["OfficePhone"] %></td></tr>
<tr><td>住宅电话</td><td><%# BookItem["HomePhone"] %></td></tr>
<tr><td>移动电话</td><td><%# BookItem["MobilePhone"] %></td></tr>
<tr><td>联系地址</td><td><%# BookItem["Address"] %></td></tr>
<tr><td>邮编</td><td><%# BookItem["Postcode"] %></td></tr>
<tr><td>QQ</td><td><%# BookItem["IM_QQ"] %></td></tr>
<tr><td>MSN</td><td><%# BookItem["IM_MSN"] %></td></tr>
<tr><td>Yahoo</td><td><%# BookItem["IM_Yahoo"] %></td></tr>
<tr><td>Skype</td><td><%# BookItem["IM_Skype"] %></td></tr>
<tr><td>电子邮箱</td><td><a href="email.aspx?mail=<%# BookItem["Email"] %>"><%# BookItem["Email"] %></a></td></tr>
<tr><td>个人主页</td><td><%# BookItem["Homepage"] %></td></tr>
<tr><td>备注</td><td><%# BookItem["Comment"] %></td></tr>
</table>
</asp:Panel>
<h3>照片</h3>
<asp:Panel ID="pnlPhotos" runat="server" />
</form>
</body>
</html>
