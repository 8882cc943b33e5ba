<%@ Page Language="C#" AutoEventWireup="true" CodeFile="FileUpload.aspx.cs" Inherits="Base_FileUpload_FileUpload" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>附件</title>
    <script type="text/javascript">
        function openImageWindow(img) {
            window.open(img.src);
        }

        function fileChanged(file) {
            var path = file.value;
            document.getElementById('<%= TextBox2.ClientID %>').value = path;
            document.getElementById('<%= TextBox1.ClientID %>').value = path.substring(path.lastIndexOf('\\') + 1);
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Panel ID="Panel1" runat="server">
            <asp:Label ID="labFileTypeName" runat="server" />
            <asp:TextBox ID="TextBox1" runat="server" />
            <asp:TextBox ID="TextBox2" runat="server" />
            <asp:FileUpload ID="FileUpload1" runat="server" onchange="fileChanged(this)" />
            <asp:Button ID="Button1" runat="server" Text="上传" OnClick="Button1_Click" />
            <asp:Label ID="LabFileName" runat="server" />
        </asp:Panel>
        <asp:Label ID="labTypeName" runat="server" />
        <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" DataKeyNames="iRecNo" AutoGenerateColumns="False"
            OnRowDataBound="GridView1_RowDataBound" OnRowCommand="GridView1_RowCommand">
            <Columns>
                <asp:BoundField HeaderText="序号" />
                <asp:BoundField DataField="sFileShowName" HeaderText="名称" />
                <asp:BoundField DataField="sUserName" HeaderText="上传人" />
                <asp:BoundField DataField="dInputDate" HeaderText="上传时间" />
                <asp:CommandField ShowDeleteButton="True" DeleteText="删除" />
            </Columns>
        </asp:GridView>
        <asp:Panel ID="Panel2" runat="server">
            <asp:Image ID="Image1" runat="server" />
        </asp:Panel>
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" ProviderName="<%$ ConnectionStrings:SysBase.ProviderName %>"
            SelectCommand="select a.iRecNo,a.sFileShowName,b.sName as sUserName,a.dInputDate from FileUplad as a,bscdataperson as b where a.sUserID=b.sCode and a.iFormID=@iformid and a.sTableName=@tablename and a.iTableRecNo=@irecno"
            DeleteCommand="delete from FileUplad where iRecNo=@iRecNo">
            <SelectParameters>
                <asp:QueryStringParameter Name="iformid" QueryStringField="iformid" Type="Int32" />
                <asp:QueryStringParameter Name="tablename" QueryStringField="tablename" />
                <asp:QueryStringParameter Name="irecno" QueryStringField="irecno" Type="Int32" />
            </SelectParameters>
            <DeleteParameters>
                <asp:Parameter Name="iRecNo" />
            </DeleteParameters>
        </asp:SqlDataSource>
    </form>
</body>
</html>
