/*
 * Lists, shows, uploads and deletes the files attached to one business record, which the iformid,
 * tablename and irecno request values identify, in either image mode or attachment mode ("acc").
 * Page_Load sets up SqlDataSource1, the labels and Image1. Button1_Click writes the posted file
 * under a year-month folder and inserts a FileUplad row. Clicking a grid row posts back
 * "showImage:" through RaisePostBackEvent, and the row Delete command and "deleteFile:" postbacks
 * remove files. The name written to disk is rebuilt from stored columns wherever a file is shown
 * or deleted, so the save and rebuild formats must stay in step.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Text;
using sysBaseDAL.common;

public partial class Base_FileUpload_FileUpload : System.Web.UI.Page, IPostBackEventHandler
{
    /// <summary>
    /// Runs on every request: it wires the connection string, keeps the image-only filter in place,
    /// and on first load sizes Image1, picks the labels for the mode and shows the first image.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The connection string comes from configuration rather than markup and is assigned before
        // the grid's data source is queried.
        this.SqlDataSource1.ConnectionString = ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString;
        // On postbacks this appends the same filter that the first-load branch appends at 41, so
        // any mode other than "acc" lists only rows that have an sImageID.
        if (IsPostBack && Request.QueryString["fileType"] != "acc")
        {
            SqlDataSource1.SelectCommand += " and isnull(sImageID,'')<>''";
        }
        if (!IsPostBack)
        {
            string fileType = Request.QueryString["fileType"] == null ? "" : Request.QueryString["fileType"].ToString();
            // Width and height default to 100 when absent; a non-numeric value makes
            // Convert.ToInt32 throw.
            int imgWidth = Request.QueryString["width"] == null ? 100 : Convert.ToInt32(Request.QueryString["width"]);
            int imgHeight = Request.QueryString["height"] == null ? 100 : Convert.ToInt32(Request.QueryString["height"]);

            Image1.Width = imgWidth;
            Image1.Height = imgHeight;

            // Only the exact value "acc" selects attachment mode; any other value, including none,
            // is treated as image mode here.
            if (fileType == "acc")
            {
                Panel2.Visible = false;
                labFileTypeName.Text = "附件名称";
                labTypeName.Text = "附件";
            }
            else
            {
                SqlDataSource1.SelectCommand += " and isnull(sImageID,'')<>''";
                SqlDataSource1.DataBind();

                labFileTypeName.Text = "图片名称";
                labTypeName.Text = "图片";

                // 显示第一张图片
                if (GridView1.Rows.Count > 0)
                {
                    // DataKeys[0] holds the iRecNo of the first listed row, and the full record is
                    // read back to rebuild its URL.
                    int iRecNo = Convert.ToInt32(GridView1.DataKeys[0].Value);
                    sqlHelper sqlHelper = new sqlHelper(ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString);
                    DataTable dt = sqlHelper.getTableData("select sYearMonth,iFormID,sTableName,iTableRecNo,sImageID,sFileName,sFileShowName from FileUplad where iRecNo='" + iRecNo + "'");
                    if (dt.Rows.Count > 0)
                    {
                        // The URL repeats the on-disk naming, for example form 7, table T, record
                        // 3, image ID 7_2 and stored name S give "7_T_3_7_2_S" inside the
                        // year-month folder.
                        string sUrl = "../imageUpload/images//" + dt.Rows[0]["sYearMonth"].ToString() + "//" + dt.Rows[0]["iFormID"].ToString() + "_" + dt.Rows[0]["sTableName"].ToString() + "_" + dt.Rows[0]["iTableRecNo"].ToString() + "_" + dt.Rows[0]["sImageID"].ToString() + "_" + dt.Rows[0]["sFileName"].ToString();
                        Image1.ImageUrl = sUrl;
                        TextBox1.Text = dt.Rows[0]["sFileShowName"].ToString();
                        // 保存属性
                        Image1.Attributes.Add("iTableRecNo", dt.Rows[0]["iTableRecNo"].ToString());
                        Image1.Attributes["iRecNo"] = iRecNo.ToString();
                    }
                }

                // In image mode tablename and iformid are required; if either is absent, ToString
                // on the null value throws.
                string tablename = Request["tablename"].ToString();
                string iformid = Request["iformid"].ToString();
                Image1.Attributes.Add("tablename", tablename);
                Image1.Attributes.Add("iformid", iformid);
                Image1.Attributes.Add("onclick", "openImageWindow(this)");
                Image1.Attributes.Add("style", "cursor:pointer");
            }

            // View mode hides grid column 4, which holds the delete link set up in
            // GridView1_RowDataBound, and hides Panel1.
            if (Request["usetype"] == "view")
            {
                GridView1.Columns[4].Visible = false;
                Panel1.Visible = false;
            }

            // Sets the readonly attribute in the browser rather than the control's ReadOnly
            // property.
            TextBox2.Attributes.Add("readonly", "readonly");
        }
    }

    /// <summary>
    /// Doubles each single quote so the value fits inside a quoted T-SQL literal, e.g. O'Brien
    /// becomes O''Brien; null stays null and concatenates as an empty string.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Validates the request values and file size, then either stores an image with a generated
    /// image ID or stores a plain attachment, and reports any failure through a client-side alert.
    /// </summary>
    protected void Button1_Click(object sender, EventArgs e)
    {
        if (FileUpload1.HasFile)
        {
            LabFileName.Text = FileUpload1.FileName;

            try
            {
                // The "yyyy-MM" text names both the disk subfolder and the sYearMonth column, so
                // later reads find the file in the folder it was saved to.
                string yearMonth = DateTime.Now.ToString("yyyy-MM");
                string uploadFolder = Server.MapPath("Files");
                string tablename = Request["tablename"].ToString();
                string iformid = Request["iformid"].ToString();
                string irecno = Request["irecno"].ToString();
                // Path.GetFileName returns only the part after the last directory separator, so an
                // iformid such as "a/b" yields a different string and is rejected; this keeps the
                // combined name inside a single folder.
                if (System.IO.Path.GetFileName(iformid + "_" + tablename + "_" + irecno) != iformid + "_" + tablename + "_" + irecno)
                {
                    this.ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"参数不正确\")</script>");
                    return;
                }
                // When usetype is absent it defaults to "view"; only "add" skips the cleanup of
                // stale paths after saving.
                string usetype = Request.QueryString["usetype"] == null ? "view" : Request.QueryString["usetype"].ToString();
                string fileType = Request.QueryString["fileType"] == null ? "" : Request.QueryString["fileType"].ToString();

                int fileLength = FileUpload1.PostedFile.ContentLength;
                // The limit is in megabytes with a default of 4, e.g. filesize=2 allows up to 2 ×
                // 1048576 = 2097152 bytes; a non-numeric value makes int.Parse throw, and the
                // outer catch alerts the message.
                int maxFileSize = Request["filesize"] == null ? 4 : int.Parse(Request["filesize"].ToString());
                if (fileLength > (1048576 * maxFileSize))
                {
                    this.ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"文件太大，不能超过" + maxFileSize.ToString() + "M\")</script>");
                    return;
                }

                // Only "image" takes the image branch; "acc", an empty value and anything else are
                // saved as attachments under Files.
                if (fileType == "image")
                {
                    string type = FileUpload1.PostedFile.ContentType.ToLower();
                    // Both checks must pass: the browser-reported MIME type must contain "image"
                    // and the extension must be one of the five listed, compared in lower case.
                    if (!type.Contains("image") || !new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(System.IO.Path.GetExtension(FileUpload1.FileName).ToLower()))
                    {
                        this.ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"文件格式不正确\")</script>");
                    }
                    else
                    {
                        uploadFolder = Server.MapPath("../imageUpload/images");
                        string imageName = TextBox1.Text.Substring(0, TextBox1.Text.LastIndexOf(".") < 0 ? TextBox1.Text.Length : TextBox1.Text.LastIndexOf("."));
                        sqlHelper sqlHelper = new sqlHelper(ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString);
                        // Numbering starts at the listed row count plus one and climbs past IDs
                        // already stored for this record; e.g. with 3 rows and 7_4 taken, it tries
                        // 7_4, then settles on 7_5.
                        int imageNo = GridView1.Rows.Count + 1;
                        while (sqlHelper.getTableData("select iRecNo from FileUplad where iformid='" + SqlText(iformid) + "' and sTableName='" + SqlText(tablename) + "' and iTableRecNo='" + SqlText(irecno) + "' and sImageID='" + SqlText(iformid + '_' + imageNo) + "'").Rows.Count > 0)
                        {
                            imageNo++;
                        }
                        string imageID = iformid + '_' + imageNo.ToString();

                        StringBuilder sbSql = new StringBuilder();
                        sbSql.Append(" delete from FileUplad where iformid='" + SqlText(iformid) + "' and sTableName='" + SqlText(tablename) + "' and iTableRecNo='" + SqlText(irecno) + "' and sImageID='" + SqlText(imageID) + "'");
                        // The delete, insert and identity select go to the database as one batch,
                        // so SCOPE_IDENTITY returns the identity of this insert.
                        sbSql.Append(" insert into FileUplad (iFormID,sTableName,iTableRecNo,sYearMonth,sFileName,sFileShowName,sUserID,dInputDate,sImageID,iType) values ");

                        // The timestamp, down to four fractional-second digits, is prefixed so
                        // repeated uploads of the same file name get distinct stored names;
                        // InvariantInfo keeps the digits independent of culture.
                        string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", DateTimeFormatInfo.InvariantInfo);
                        string newName = timeStamp + "_" + FileUpload1.FileName;

                        sbSql.Append(" ('" + SqlText(iformid) + "','" + SqlText(tablename) + "','" + SqlText(irecno) + "','" + yearMonth + "','" + SqlText(newName) + "','" + SqlText(TextBox1.Text) + "','" + SqlText(HttpContext.Current.User.Identity.Name) + "','" + DateTime.Now.ToString() + "','" + SqlText(imageID) + "',0) ");
                        sbSql.Append(" select SCOPE_IDENTITY() as r");

                        // The single row returned holds the new identity, which is read at 155 as
                        // the image's iRecNo.
                        DataTable dt = sqlHelper.getTableData(sbSql.ToString());

                        // The year-month folder is created on first use; the row has already been
                        // inserted at this point.
                        if (!System.IO.Directory.Exists(uploadFolder + "//" + yearMonth))
                        {
                            System.IO.Directory.CreateDirectory(uploadFolder + "//" + yearMonth);
                        }
                        // The disk name is iformid_tablename_irecno_imageID_newName, the pattern
                        // that Page_Load, showImage and the delete handlers rebuild.
                        FileUpload1.SaveAs(uploadFolder + "//" + yearMonth + "//" + iformid + "_" + tablename + "_" + irecno + "_" + imageID + "_" + newName);

                        Image1.ImageUrl = "../imageUpload/images/" + yearMonth + "/" + iformid + "_" + tablename + "_" + irecno + "_" + imageID + "_" + newName;
                        Image1.Attributes.Add("iTableRecNo", irecno);
                        Image1.Attributes["iRecNo"] = dt.Rows[0][0].ToString();
                        Image1.Attributes.Add("tablename", tablename);
                        Image1.Attributes.Add("iformid", iformid);
                        Image1.Attributes.Add("onclick", "openImageWindow(this)");
                        Image1.Attributes.Add("style", "cursor:pointer");
                        // Rebinding makes the new row appear in the grid within this same
                        // response.
                        GridView1.DataBind();
                        TextBox1.Text = "";
                        TextBox2.Text = "";

                        // Outside add mode, SpGetFilePathWithoutData returns sPath values relative
                        // to the images folder, and each existing file among them is deleted; any
                        // exception here is ignored so it never reaches the outer alert.
                        if (usetype != "add")
                        {
                            try
                            {
                                DataTable dt1 = sqlHelper.commExecAndReturn("exec SpGetFilePathWithoutData '" + SqlText(iformid) + "','" + SqlText(tablename) + "','" + SqlText(irecno) + "' ");
                                if (dt1.Rows.Count > 0)
                                {
                                    for (int t = 0; t < dt1.Rows.Count; t++)
                                    {
                                        string path = dt1.Rows[t]["sPath"].ToString();
                                        string delfile = Server.MapPath("../imageUpload/images/" + path);
                                        if (System.IO.File.Exists(delfile))
                                        {
                                            System.IO.File.Delete(delfile);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                else
                {
                    // The attachment branch saves the file first and inserts the row afterwards,
                    // without an sImageID, so image-mode listings exclude these rows.
                    if (!System.IO.Directory.Exists(uploadFolder + "//" + yearMonth))
                    {
                        System.IO.Directory.CreateDirectory(uploadFolder + "//" + yearMonth);
                    }

                    string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", DateTimeFormatInfo.InvariantInfo);
                    string newName = timeStamp + "_" + FileUpload1.FileName;

                    // Attachment names omit the image ID: iformid_tablename_irecno_newName, the
                    // same pattern that the "acc" delete paths rebuild.
                    FileUpload1.SaveAs(uploadFolder + "//" + yearMonth + "//" + iformid + "_" + tablename + "_" + irecno + "_" + newName);
                    string con = ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString;

                    string sql = "insert into FileUplad (iFormID,sTableName,iTableRecNo,sYearMonth,sFileName,sFileShowName,sUserID,dInputDate,iType) values ('" + SqlText(iformid) + "','" + SqlText(tablename) + "','" + SqlText(irecno) + "','" + yearMonth + "','" + SqlText(newName) + "','" + SqlText(TextBox1.Text) + "','" + SqlText(HttpContext.Current.User.Identity.Name) + "','" + DateTime.Now + "',0)";
                    SqlQueryExec sqlEx = new SqlQueryExec(sql);
                    sqlEx.SqlQueryCommQuery(con);
                    GridView1.DataBind();
                    // With endResponse set to false the handler keeps running, including the
                    // cleanup below, while the browser is sent to reload the same URL.
                    Response.Redirect(Request.RawUrl, false);
                    ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"上传成功！\");</script>");

                    if (usetype != "add")
                    {
                        try
                        {
                            sqlHelper sqlHelper = new sqlHelper(con);
                            DataTable dt1 = sqlHelper.commExecAndReturn("exec SpGetFilePathWithoutData '" + SqlText(iformid) + "','" + SqlText(tablename) + "','" + SqlText(irecno) + "' ");
                            if (dt1.Rows.Count > 0)
                            {
                                for (int t = 0; t < dt1.Rows.Count; t++)
                                {
                                    string path = dt1.Rows[t]["sPath"].ToString();
                                    // Attachment cleanup maps each returned sPath under Files
                                    // rather than under the images folder.
                                    string delfile = Server.MapPath("Files/" + path);
                                    if (System.IO.File.Exists(delfile))
                                    {
                                        System.IO.File.Delete(delfile);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }

                TextBox1.Text = "";
                TextBox2.Text = "";
            }
            catch (Exception ex)
            {
                // The message is flattened to one line so it can sit inside the JavaScript string
                // literal of the alert.
                string errorInfo = ex.Message.Replace("\r\n", " ").Replace("\n", " ");
                this.ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"" + errorInfo.Replace("\r\n", "\\r\\n").Replace("\n", "\\n") + "\")</script>");
            }
        }
        else
        {
            this.ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"请选择文件！\")</script>");
        }
    }

    /// <summary>
    /// Adds per-row client behaviour: a delete confirmation, a pointer cursor and, in image mode, a
    /// row-click postback that shows that row's image.
    /// </summary>
    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        string fileType = Request.QueryString["fileType"] == null ? "" : Request.QueryString["fileType"].ToString();
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // Only rows in Normal or Alternate state are wired; rows in selected or edit states
            // are left as rendered.
            if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
            {
                ((LinkButton)e.Row.Cells[4].Controls[0]).Attributes.Add("onclick", "javascript:event.cancelBubble=true;return confirm('你确认要删除吗?')");
                // In the confirmation script, cancelBubble stops the delete click from also
                // reaching the row's onclick and posting a showImage event.
                e.Row.Attributes.Add("style", "cursor:pointer");
                if (fileType == "image")
                {
                    // The event argument carries the row index after "showImage:", and
                    // RaisePostBackEvent routes it to showImage.
                    e.Row.Attributes.Add("onclick", this.Page.ClientScript.GetPostBackEventReference(this, "showImage:" + e.Row.RowIndex.ToString()));
                }
            }
        }
        // Header and footer rows have RowIndex -1; each data row gets a 1-based sequence number in
        // cell 0, e.g. index 0 shows "1".
        if (e.Row.RowIndex != -1)
        {
            e.Row.Cells[0].Text = (e.Row.RowIndex + 1).ToString();
        }
    }

    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName.ToString() == "Delete")
        {
            // CommandArgument carries the row index, which DataKeys turns into the record's
            // iRecNo.
            int iRecNo = Convert.ToInt32(GridView1.DataKeys[Convert.ToInt32(e.CommandArgument)].Value);
            try
            {
                string fileType = Request.QueryString["fileType"] == null ? "" : Request.QueryString["fileType"].ToString();
                sqlHelper sqlHelper = new sqlHelper(ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString);
                // The inner join to bscdataperson returns nothing when the uploader's sUserID has
                // no match, and then no file is deleted.
                DataTable dt = sqlHelper.getTableData("select a.iformid,a.stablename,a.iTableRecNo,a.syearmonth,a.sfilename,a.sFileShowName,b.sName as sUserName,a.sImageID from fileuplad as a,bscdataperson as b where a.irecno='" + iRecNo.ToString() + "' and a.sUserID=b.sCode ");
                if (dt.Rows.Count > 0)
                {
                    // "acc" rows are looked up under Files without an image ID, while every other
                    // mode uses the images folder with the sImageID segment, matching how
                    // Button1_Click saved them.
                    if (fileType == "acc")
                    {
                        string uploadFolder = Server.MapPath("Files");
                        string delfile = uploadFolder + "//" + dt.Rows[0]["syearmonth"].ToString() + "//" + dt.Rows[0]["iformid"].ToString() + "_" + dt.Rows[0]["stablename"].ToString() + "_" + dt.Rows[0]["iTableRecNo"].ToString() + "_" + dt.Rows[0]["sfilename"].ToString();
                        if (System.IO.File.Exists(delfile))
                        {
                            System.IO.File.Delete(delfile);
                        }
                    }
                    else
                    {
                        string uploadFolder = Server.MapPath("../imageUpload/images");
                        string delfile = uploadFolder + "//" + dt.Rows[0]["syearmonth"].ToString() + "//" + dt.Rows[0]["iformid"].ToString() + "_" + dt.Rows[0]["stablename"].ToString() + "_" + dt.Rows[0]["iTableRecNo"].ToString() + "_" + dt.Rows[0]["sImageID"].ToString() + "_" + dt.Rows[0]["sfilename"].ToString();
                        if (System.IO.File.Exists(delfile))
                        {
                            System.IO.File.Delete(delfile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the alert is written straight into the response and the handler
                // returns without clearing the text boxes.
                Response.Write("<script>alert(\"" + ex.Message.Replace("\r\n", "\\r\\n").Replace("\n", "\\n") + "\")</script>");
                return;
            }
            TextBox1.Text = "";
            TextBox2.Text = "";
        }
    }

    /// <summary>
    /// Handles the custom postbacks: the 10 characters of "showImage:" and the 11 of "deleteFile:"
    /// are stripped before parsing, and showImage receives a row index while deleteFile receives an
    /// iRecNo.
    /// </summary>
    void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
    {
        if (eventArgument.StartsWith("showImage:"))
        {
            string fileType = Request.QueryString["fileType"] == null ? "" : Request.QueryString["fileType"].ToString();
            if (fileType == "image")
            {
                // showImage runs only in image mode, even if a showImage event arrives in another
                // mode.
                showImage(int.Parse(eventArgument.Substring(10)));
            }
        }
        else if (eventArgument.StartsWith("deleteFile:") && Request["usetype"] != "view")
        {
            // Deletion is refused when usetype is "view"; int.Parse throws if the text after the
            // prefix is not a number.
            deleteFile(int.Parse(eventArgument.Substring(11)));
        }
    }

    /// <summary>
    /// Loads the record behind a grid row into Image1 and TextBox1, rebuilding the image URL in the
    /// same way as Page_Load.
    /// </summary>
    private void showImage(int rowIndex)
    {
        int iRecNo = Convert.ToInt32(GridView1.DataKeys[rowIndex].Value);
        sqlHelper sqlHelper = new sqlHelper(ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString);
        try
        {
            DataTable dt = sqlHelper.getTableData("select sYearMonth,iFormID,sTableName,iTableRecNo,sImageID,sFileName,sFileShowName from FileUplad where iRecNo='" + iRecNo + "'");
            if (dt.Rows.Count > 0)
            {
                string sUrl = "../imageUpload/images//" + dt.Rows[0]["sYearMonth"].ToString() + "//" + dt.Rows[0]["iFormID"].ToString() + "_" + dt.Rows[0]["sTableName"].ToString() + "_" + dt.Rows[0]["iTableRecNo"].ToString() + "_" + dt.Rows[0]["sImageID"].ToString() + "_" + dt.Rows[0]["sFileName"].ToString();
                Image1.ImageUrl = sUrl;
                Image1.Attributes["iRecNo"] = iRecNo.ToString();
                Image1.Attributes["iTableRecNo"] = dt.Rows[0]["iTableRecNo"].ToString();

                string tablename = Request["tablename"].ToString();
                string iformid = Request["iformid"].ToString();
                Image1.Attributes.Add("tablename", tablename);
                Image1.Attributes.Add("iformid", iformid);

                TextBox1.Text = dt.Rows[0]["sFileShowName"].ToString();
            }
            else
            {
                // If the record no longer exists, an alert is shown and Image1 keeps its previous
                // image.
                this.ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"图片已不存在\")</script>");
            }
        }
        catch (Exception ex)
        {
            string errorInfo = ex.Message.Replace("\r\n", " ").Replace("\n", " ");
            this.ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"" + errorInfo.Replace("\r\n", "\\r\\n").Replace("\n", "\\n") + "\")</script>");
        }
        // TextBox2 is cleared whether or not the lookup succeeded.
        TextBox2.Text = "";
    }

    /// <summary>
    /// Deletes a record's file and then its row, but only if the record belongs to the iformid,
    /// tablename and irecno of the current request.
    /// </summary>
    private void deleteFile(int iRecNo)
    {
        try
        {
            string fileType = Request.QueryString["fileType"] == null ? "" : Request.QueryString["fileType"].ToString();
            sqlHelper sqlHelper = new sqlHelper(ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString);
            // The extra conditions on iFormID, sTableName and iTableRecNo restrict the lookup to
            // the current owner record, so an iRecNo from another record matches no row and
            // nothing is deleted.
            DataTable dt = sqlHelper.getTableData("select a.iformid,a.stablename,a.iTableRecNo,a.syearmonth,a.sfilename,a.sFileShowName,b.sName as sUserName,a.sImageID from fileuplad as a,bscdataperson as b where a.irecno='" + iRecNo.ToString() + "' and a.sUserID=b.sCode and a.iFormID='" + SqlText(Request["iformid"]) + "' and a.sTableName='" + SqlText(Request["tablename"]) + "' and a.iTableRecNo='" + SqlText(Request["irecno"]) + "'");
            if (dt.Rows.Count > 0)
            {
                if (fileType == "acc")
                {
                    string uploadFolder = Server.MapPath("Files");
                    string delfile = uploadFolder + "//" + dt.Rows[0]["syearmonth"].ToString() + "//" + dt.Rows[0]["iformid"].ToString() + "_" + dt.Rows[0]["stablename"].ToString() + "_" + dt.Rows[0]["iTableRecNo"].ToString() + "_" + dt.Rows[0]["sfilename"].ToString();
                    if (System.IO.File.Exists(delfile))
                    {
                        System.IO.File.Delete(delfile);
                    }
                }
                else
                {
                    string uploadFolder = Server.MapPath("../imageUpload/images");
                    string delfile = uploadFolder + "//" + dt.Rows[0]["syearmonth"].ToString() + "//" + dt.Rows[0]["iformid"].ToString() + "_" + dt.Rows[0]["stablename"].ToString() + "_" + dt.Rows[0]["iTableRecNo"].ToString() + "_" + dt.Rows[0]["sImageID"].ToString() + "_" + dt.Rows[0]["sfilename"].ToString();
                    if (System.IO.File.Exists(delfile))
                    {
                        System.IO.File.Delete(delfile);
                    }
                }

                // The row is removed only after the file step; if File.Delete throws, the catch
                // alerts the error and the row stays in place.
                sqlHelper.commExec("delete from fileuplad where iRecNo='" + iRecNo + "'");
                // Rebinding drops the deleted record from the grid in the same response.
                GridView1.DataBind();
            }
        }
        catch (Exception ex)
        {
            this.ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"" + ex.Message.Replace("\r\n", "\\r\\n").Replace("\n", "\\n") + "\")</script>");
            return;
        }
        TextBox1.Text = "";
        TextBox2.Text = "";
    }
}
