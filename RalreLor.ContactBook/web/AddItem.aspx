<%@ Page Language="C#" Inherits="RalreLor.ContactBook.AddItemPage" %>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><title>我的通讯簿 - 添加条目</title>
<script type="text/javascript">
function BringNewGroupBox() {
  document.getElementById("tbGroup").style.display = document.getElementById("ddlGroup").value == "" ? "" : "none";
}
</script>
</head>
<body onload="BringNewGroupBox()">
<form runat="server">
<h2>添加条目</h2>
<p><a href="default.aspx">返回通讯簿</a></p>
<p>姓名: <asp:TextBox ID="tbName" runat="server" />
索引: <asp:DropDownList ID="ddlNameIndex" runat="server">
<asp:ListItem>A</asp:ListItem><asp:ListItem>B</asp:ListItem><asp:ListItem>C</asp:ListItem><asp:ListItem>D</asp:ListItem><asp:ListItem>E</asp:ListItem><asp:ListItem>F</asp:ListItem><asp:ListItem>G</asp:ListItem><asp:ListItem>H</asp:ListItem><asp:ListItem>I</asp:ListItem><asp:ListItem>J</asp:ListItem><asp:ListItem>K</asp:ListItem><asp:ListItem>L</asp:ListItem><asp:ListItem>M</asp:ListItem><asp:ListItem>N</asp:ListItem><asp:ListItem>O</asp:ListItem><asp:ListItem>P</asp:ListItem><asp:ListItem>Q</asp:ListItem><asp:ListItem>R</asp:ListItem><asp:ListItem>S</asp:ListItem><asp:ListItem>T</asp:ListItem><asp:ListItem>U</asp:ListItem><asp:ListItem>V</asp:ListItem><asp:ListItem>W</asp:ListItem><asp:ListItem>X</asp:ListItem><asp:ListItem>Y</asp:ListItem><asp:ListItem>Z</asp:ListItem><asp:ListItem Value="0">其他</asp:ListItem>
</asp:DropDownList></p>
<p>分组: <asp:DropDownList ID="ddlGroup" runat="server" /> <asp:TextBox ID="tbGroup" runat="server" /></p>
<p>呢称: <asp:TextBox ID="tbNickname" runat="server" /></p>
<p>性别: <asp:RadioButtonList ID="rgSex" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
<asp:ListItem Value="True" Selected="True">男</asp:ListItem><asp:ListItem Value="False">女</asp:ListItem></asp:RadioButtonList></p>
<p>生日: <asp:TextBox ID="tbBirthday" runat="server" /> <asp:CheckBox ID="cbLunarDate" runat="server" Text="农历" /></p>
<p>职业: <asp:TextBox ID="tbJob" runat="server" /></p>
<p>办公电话: <asp:TextBox ID="tbOfficePhone" runat="server" /></p>
<p>住宅电话: <asp:TextBox ID="tbHomePhone" runat="server" /></p>
<p>移动电话: <asp:TextBox ID="tbMobilePhone" runat="server" /></p>
<p>联系地址: <asp:TextBox ID="tbAddress" runat="server" /></p>
<p>邮编: <asp:TextBox ID="tbPostcode" runat="server" /></p>
<p>QQ: <asp:TextBox ID="tbIM_QQ" runat="server" /> MSN: <asp:TextBox ID="tbIM_MSN" runat="server" /></p>
<p>Yahoo: <asp:TextBox ID="tbIM_Yahoo" runat="server" /> Skype: <asp:TextBox ID="tbIM_Skype" runat="server" /></p>
<p>电子邮箱: <asp:TextBox ID="tbEmail" runat="server" /></p>
<p>个人主页: <asp:TextBox ID="tbHomepage" runat="server" /></p>
<p>备注: <asp:TextBox ID="tbComment" runat="server" TextMode="MultiLine" /></p>
<p><asp:Button ID="btnAdd" runat="server" Text="添加" /></p>
<p><asp:Label ID="lblMessage" runat="server" /></p>
</form>
</body>
</html>
