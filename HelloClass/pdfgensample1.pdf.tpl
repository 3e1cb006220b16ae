# Template of the sample program: an A4 page and the fields HelloClass fills.
# field NAME X Y WIDTH HEIGHT [FONTSIZE], in points from the page's bottom-left corner.
page 595 842
field f1 50 770 250 30 16
field f2 50 730 250 20
field f3 50 700 250 20
field f4 50 640 300 40
field f5 50 560 300 60
field f6 50 530 250 20
