var _yt_player={};(function(g){var window=this;
var Xy={Rv:function(a){a.reverse()},
Sp:function(a,b){a.splice(0,b)},
Sw:function(a,b){var c=a[0];a[0]=a[b%a.length];a[b%a.length]=c}};
var Kq=function(a,b){return a+b};
var Qz=function(a){a=a.split("");Xy.Sw(a,3);Xy.Rv(a,5);Xy.Sp(a,2);Xy.Sw(a,7);return a.join("")};
g.Pt=function(a,b,c){c&&(c=Qz(decodeURIComponent(c)),a.set(b,encodeURIComponent(c)))};
g.signatureTimestamp=19834;
})(_yt_player);
