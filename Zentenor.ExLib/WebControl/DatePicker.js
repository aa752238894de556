// exDatePicker 按钮调用的日期选择: ZentenorShowDateSelector(控件名, event)
// 在按钮旁打开月历, 可前后翻月; 点选某日后把日期以 yyyy-MM-dd 写入 id 或 name 为该控件名的输入框, 然后关闭
function ZentenorShowDateSelector(name, event)
{
	var input = document.getElementById(name) || document.getElementsByName(name)[0];
	var old = document.getElementById("ZentenorDateSelector");
	if (old) old.parentNode.removeChild(old);
	if (!input) return;

	var rect = (event.target || event.srcElement).getBoundingClientRect();
	var box = document.createElement("div");
	box.id = "ZentenorDateSelector";
	box.style.cssText = "position:absolute;z-index:1000;background:#fff;border:1px solid #3D4D81;padding:4px;font:12px sans-serif";
	box.style.left = (rect.left + window.pageXOffset) + "px";
	box.style.top = (rect.bottom + window.pageYOffset) + "px";

	// 从输入框已有的日期所在月开始, 否则从本月开始
	var match = /^(\d{4})-(\d{1,2})-(\d{1,2})/.exec(input.value);
	var shown = match ? new Date(Number(match[1]), Number(match[2]) - 1, 1) : new Date();
	shown.setDate(1);

	function pad(n) { return (n < 10 ? "0" : "") + n; }

	function draw()
	{
		var year = shown.getFullYear(), month = shown.getMonth();
		var first = new Date(year, month, 1).getDay(), days = new Date(year, month + 1, 0).getDate();
		var html = "<table cellspacing='0' cellpadding='2'><tr><td><a href='#' data-move='-1'>&lt;</a></td>"
			+ "<td colspan='5' align='center'>" + year + "-" + pad(month + 1) + "</td><td><a href='#' data-move='1'>&gt;</a></td></tr><tr>";
		for (var i = 0; i < 7; i++) html += "<th>" + "日一二三四五六".charAt(i) + "</th>";
		html += "</tr><tr>";
		for (i = 0; i < first; i++) html += "<td></td>";
		for (var day = 1; day <= days; day++)
		{
			if (day > 1 && (first + day - 1) % 7 == 0) html += "</tr><tr>";
			html += "<td align='right'><a href='#' data-day='" + day + "'>" + day + "</a></td>";
		}
		box.innerHTML = html + "</tr></table>";
	}

	box.onclick = function (e)
	{
		var target = (e || window.event).target || window.event.srcElement;
		if (target.getAttribute("data-move"))
		{
			shown.setMonth(shown.getMonth() + Number(target.getAttribute("data-move")));
			draw();
		}
		else if (target.getAttribute("data-day"))
		{
			input.value = shown.getFullYear() + "-" + pad(shown.getMonth() + 1) + "-" + pad(Number(target.getAttribute("data-day")));
			box.parentNode.removeChild(box);
		}
		return false;
	};

	draw();
	document.body.appendChild(box);
}
