<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="IXDEZO_Index.aspx.cs" Inherits="DaldeMex.IXDEZO_Index" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>IXDEZO Index</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="hidSourceID" runat="server" />
        <asp:Label ID="Label2" runat="server" Text="Search:" />
        <asp:TextBox ID="txtSearchText" runat="server" AutoPostBack="true" />
        <asp:Button ID="cmdClearSearchText" runat="server" Text="Clear"
            OnClientClick="document.getElementById('hidSourceID').value = this.name;" />
        <br />
        <asp:Label ID="Label3" runat="server" Text="Keywords:" />
        <asp:CheckBox ID="chkShowAllTopics" runat="server" AutoPostBack="true" Text="show all topics" />
        <asp:CheckBoxList ID="chklistKeywords" runat="server" AutoPostBack="true" />
        <asp:SqlDataSource ID="SqlDataSource1" runat="server"
            ConnectionString="<%$ ConnectionStrings:IXDEZO_Content %>"
            ProviderName="<%$ ConnectionStrings:IXDEZO_Content.ProviderName %>" />
        <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false"
            OnRowCreated="GridView1_RowCreated">
            <Columns>
                <asp:HyperLinkField DataTextField="ContentFolder" DataNavigateUrlFields="ID"
                    DataNavigateUrlFormatString="TopicView.aspx?ID={0}" />
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
