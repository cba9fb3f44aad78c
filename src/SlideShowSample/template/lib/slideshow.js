// #slideshow の img を1枚ずつ表示し、3秒ごとに次の画像へ切り替える。
(function() {
	var imgs = document.querySelectorAll("#slideshow img");
	var cur = 0;
	function show() {
		for (var i = 0; i < imgs.length; i++) {
			imgs[i].style.display = (i == cur) ? "" : "none";
		}
		cur = (cur + 1) % imgs.length;
	}
	if (imgs.length > 0) {
		show();
		setInterval(show, 3000);
	}
})();
