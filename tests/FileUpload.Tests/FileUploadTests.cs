/*
 * Drives the FileUpload.aspx page over HTTP and checks its HTML, the files under src and the
 * FileUplad table. AddFile seeds a row through psql and writes the matching file. Get reads the
 * page; Post, PostBack and Upload read it again first so they can send its view state back with
 * their form fields. All tests share one HttpClient, Src and YearMonth, and each uses its own
 * irecno values or table, so one test's rows stay out of another's list.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Xunit;

// Runs against the site that run.sh serves, on a fresh SysBase.
public class FileUploadTests
{
    /// <summary>
    /// The trailing '&amp;' lets the tests append their query strings. iformid 1001 matches the
    /// iFormID of seeded rows and the 1001_ prefix of stored file names.
    /// </summary>
    const string Page = "http://127.0.0.1:8080/Base/FileUpload/FileUpload.aspx?iformid=1001&";
    const string Sale = "tablename=SaleOrder&";
    static readonly HttpClient Http = new HttpClient();
    /// <summary>
    /// From the usual bin/Debug/&lt;framework&gt; output folder, five levels up reaches the folder
    /// that holds tests, so this is its src sibling.
    /// </summary>
    static readonly string Src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src"));
    /// <summary>
    /// Seeded rows and the folders the tests search both use this yyyy-MM value, which is taken
    /// once when the class loads.
    /// </summary>
    static readonly string YearMonth = DateTime.Now.ToString("yyyy-MM");

    [Fact]
    public void ListsTheAttachmentsOfTheRecord()
    {
        AddFile("SaleOrder", 11, "合同11");
        AddFile("SaleOrder", 12, "合同12");
        string html = Get(Sale + "fileType=acc&irecno=11");
        // The row seeded with sUserID 'admin' is expected to show that user as 系统管理员.
        Assert.Contains("<td>合同11</td><td>系统管理员</td>", html);
        Assert.DoesNotContain("合同12", html);
        Assert.Contains("附件名称", html);
        Assert.DoesNotContain("Image1", html);
    }

    [Fact]
    public void UploadsAnAttachment()
    {
        string query = Sale + "fileType=acc&irecno=21&usetype=edit";
        Assert.Contains("<td>报价单</td>", Upload(query, "报价单", "quote.txt", "text/plain", 10));
        string saved = Assert.Single(Directory.GetFiles(Path.Combine(Src, "Base/FileUpload/Files", YearMonth), "1001_SaleOrder_21_*"));
        Assert.Matches(@"/1001_SaleOrder_21_\d{14}_\d{4}_quote\.txt$", saved);
        Assert.Contains("alert(\"请选择文件！\")", Upload(query, "报价单", null, null, 0));
        // 1048577 bytes is 1024 × 1024 + 1, one byte over the 1M limit named in the alert.
        Assert.Contains("alert(\"文件太大，不能超过1M\")", Upload(query + "&filesize=1", "大", "big.txt", "text/plain", 1048577));
    }

    [Fact]
    public void ListsThePicturesAndShowsTheFirst()
    {
        AddFile("SaleOrder", 31, "附件31");
        string first = AddFile("SaleOrder", 31, "图片31", "1001_1").Path;
        string html = Get(Sale + "fileType=image&irecno=31&width=120&height=80");
        Assert.DoesNotContain("附件31", html);
        Assert.Contains("src=\"../imageUpload/images//" + YearMonth + "//" + Path.GetFileName(first) + "\"", html);
        Assert.Contains("height:80px;width:120px", html);
        Assert.Contains("value=\"图片31\" name=\"TextBox1\"", html);
    }

    [Fact]
    public void UploadsAPicture()
    {
        // An existing picture with ID 1001_1 makes the new upload take 1001_2, as the file pattern
        // below expects.
        AddFile("SaleOrder", 41, "旧图", "1001_1");
        string query = Sale + "fileType=image&irecno=41&usetype=edit";
        string html = Upload(query, "新图.png", "new.png", "image/png", 8);
        string saved = Assert.Single(Directory.GetFiles(Path.Combine(Src, "Base/imageUpload/images", YearMonth), "1001_SaleOrder_41_1001_2_*_new.png"));
        Assert.Contains("src=\"../imageUpload/images/" + YearMonth + "/" + Path.GetFileName(saved) + "\"", html);
        // The new row's key, read back through psql, must appear as the iRecNo attribute in the
        // page.
        Assert.Contains("iRecNo=\"" + Sql("select iRecNo from FileUplad where sFileShowName='新图.png'") + "\"", html);
        Assert.Contains("alert(\"文件格式不正确\")", Upload(query, "文本.txt", "text.txt", "text/plain", 8));

        // a name without a dot; image IDs with a gap; an attachment of the record stays out of the list
        AddFile("SaleOrder", 42, "附件42");
        AddFile("SaleOrder", 42, "图一", "1001_1");
        string third = AddFile("SaleOrder", 42, "图三", "1001_3").Path;
        // With image IDs 1 and 3 present, the new picture gets 4, one past the highest. The gap is
        // not filled, and the third file stays.
        html = Upload(Sale + "fileType=image&irecno=42&usetype=edit", "无点名", "new.png", "image/png", 8);
        Assert.Contains("<td>无点名</td>", html);
        Assert.DoesNotContain("附件42", html);
        Assert.True(File.Exists(third));
        Assert.Single(Directory.GetFiles(Path.Combine(Src, "Base/imageUpload/images", YearMonth), "1001_SaleOrder_42_1001_4_*_new.png"));
    }

    [Fact]
    public void ClickingAPictureRowShowsIt()
    {
        AddFile("SaleOrder", 51, "图一", "1001_1");
        string second = AddFile("SaleOrder", 51, "图二", "1001_2").Path;
        // The argument 1 picks the second picture row, so the index counts from zero.
        string html = PostBack(Sale + "fileType=image&irecno=51", "__Page", "showImage:1");
        Assert.Contains(Path.GetFileName(second) + "\"", html);
        Assert.Contains("value=\"图二\" name=\"TextBox1\"", html);
    }

    [Fact]
    public void DeletesAFileByItsLinkAndByPostback()
    {
        string attachment = AddFile("SaleOrder", 61, "删附件").Path;
        string query = Sale + "fileType=acc&irecno=61";
        // Takes the postback target and argument from the first delete link after the 删附件 cell.
        // The quotes in that link are HTML-encoded as &#39;.
        Match link = Regex.Match(Get(query), @"删附件</td>.*?__doPostBack\(&#39;(\w+)&#39;,&#39;([^&]+)&#39;\)");
        Assert.DoesNotContain("删附件", PostBack(query, link.Groups[1].Value, link.Groups[2].Value));
        Assert.False(File.Exists(attachment));

        (string picture, string recNo) = AddFile("SaleOrder", 62, "删图片", "1001_1");
        // A picture is deleted by its FileUplad key, so the row and the file both go.
        Assert.DoesNotContain("删图片", PostBack(Sale + "fileType=image&irecno=62", "__Page", "deleteFile:" + recNo));
        Assert.False(File.Exists(picture));
        Assert.Equal("0", Sql("select count(*) from FileUplad where iTableRecNo in (61, 62)"));
    }

    [Fact]
    public void ViewModeListsTheFilesReadOnly()
    {
        AddFile("SaleOrder", 71, "只读附件");
        string html = Get(Sale + "fileType=acc&irecno=71&usetype=view");
        Assert.Contains("<td>只读附件</td>", html);
        Assert.DoesNotContain("删除", html);
        Assert.DoesNotContain("FileUpload1", html);
    }

    [Fact]
    public void UploadRemovesTheFilesOfRecordsThatAreGone()
    {
        Sql("create table OrphanOrder (iRecNo int); insert into OrphanOrder values (1), (2)");
        string orphan = AddFile("OrphanOrder", 99, "孤图", "1001_1").Path;
        string kept = AddFile("OrphanOrder", 1, "留图", "1001_1").Path;
        // The lower-case tablename must still match rows stored as OrphanOrder. Records 1 and 2
        // exist, so 99 and 98 are orphans.
        string query = "tablename=orphanorder&fileType=image&irecno=2&usetype=";
        Upload(query + "add", "新图.png", "new.png", "image/png", 8);
        Assert.True(File.Exists(orphan));
        // An add upload leaves the orphan file; an edit upload removes it and keeps the file of
        // record 1.
        Upload(query + "edit", "新图.png", "new.png", "image/png", 8);
        Assert.False(File.Exists(orphan));
        Assert.True(File.Exists(kept));

        string orphanAttachment = AddFile("OrphanOrder", 98, "孤附件").Path;
        Upload("tablename=orphanorder&fileType=acc&irecno=2&usetype=edit", "新附件", "new.txt", "text/plain", 8);
        Assert.False(File.Exists(orphanAttachment));
    }

    // a FileUplad row of the record and its file, where the page keeps it
    static (string Path, string RecNo) AddFile(string table, int irecno, string showName, string imageId = "")
    {
        string name = Guid.NewGuid().ToString("N") + ".png";
        string recNo = Sql("insert into FileUplad (iFormID,sTableName,iTableRecNo,sYearMonth,sFileName,sFileShowName,sUserID,dInputDate,sImageID,iType) values "
            + $"(1001,'{table}',{irecno},'{YearMonth}','{name}','{showName}','admin',now(),'{imageId}',0) returning iRecNo");
        string path = imageId == ""
            ? $"{Src}/Base/FileUpload/Files/{YearMonth}/1001_{table}_{irecno}_{name}"
            : $"{Src}/Base/imageUpload/images/{YearMonth}/1001_{table}_{irecno}_{imageId}_{name}";
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, showName);
        return (path, recNo);
    }

    static string Sql(string sql)
    {
        // -q, -t and -A make psql print only bare values, so a one-value query returns just that
        // value.
        var start = new ProcessStartInfo("psql", ["-qtA", "-h", "127.0.0.1", "-U", "sysbase", "-d", "SysBase", "-c", sql]) { RedirectStandardOutput = true };
        start.Environment["PGPASSWORD"] = "sysbase";
        using Process psql = Process.Start(start);
        // The output is read to the end before WaitForExit, so a full pipe cannot block psql.
        string output = psql.StandardOutput.ReadToEnd().Trim();
        psql.WaitForExit();
        return output;
    }

    static string Get(string query)
    {
        // .Result blocks the call. A non-success status throws, wrapped in an AggregateException.
        return Http.GetStringAsync(Page + query).Result;
    }

    // posts the page's form back as a browser does: its view state, then the given fields
    static string Post(string query, MultipartFormDataContent form)
    {
        // The field regex relies on the attribute order name, id, value. Unlike Get, the post
        // returns the body whatever its status.
        foreach (Match field in Regex.Matches(Get(query), "name=\"(__VIEWSTATE|__EVENTVALIDATION)\" id=\"\\w+\" value=\"([^\"]*)\""))
        {
            form.Add(new StringContent(field.Groups[2].Value), field.Groups[1].Value);
        }
        return Http.PostAsync(Page + query, form).Result.Content.ReadAsStringAsync().Result;
    }

    static string PostBack(string query, string target, string argument)
    {
        // These are the two fields that __doPostBack fills in a browser.
        return Post(query, new MultipartFormDataContent { { new StringContent(target), "__EVENTTARGET" }, { new StringContent(argument), "__EVENTARGUMENT" } });
    }

    static string Upload(string query, string showName, string fileName, string type, int size)
    {
        // Sending the Button1 field makes ASP.NET raise that button's click.
        var form = new MultipartFormDataContent { { new StringContent(showName), "TextBox1" }, { new StringContent("上传"), "Button1" } };
        if (fileName != null)
        {
            // The content is zero bytes of the given size; only the size, type and file name
            // matter to the page.
            var file = new ByteArrayContent(new byte[size]);
            file.Headers.ContentType = new MediaTypeHeaderValue(type);
            form.Add(file, "FileUpload1", fileName);
        }
        return Post(query, form);
    }
}
